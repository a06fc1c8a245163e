/*
 * Static wrappers that forward log messages, custom keys and user identity to the Android
 * Crashlytics Java class through AndroidJavaClass. Every forwarding method does nothing in the
 * Unity Editor and opens and disposes its own class reference per call. Each catches every
 * exception and writes it to Android logcat through Log instead of throwing. No state is kept
 * between calls, so they can be made in any order.
 */
namespace VelteVio.Fabric
{
    using System;
    using UnityEngine;
    
    
    /// <summary>
    /// The instance constructor does nothing; every member that does work is static.
    /// </summary>
    public class Crashlytics
    {
		
        public Crashlytics()
        {
        }
        
        /// <summary>
        /// Writes a debug-level logcat entry tagged Crashlytics through android.util.Log.d. It has
        /// no Editor guard or try of its own. In the code shown, it is only called from catch
        /// blocks that are already past the isEditor check.
        /// </summary>
        private static void Log(string s)
        {
            AndroidJavaClass localClass = new AndroidJavaClass("android.util.Log");
            localClass.CallStatic<int>("d", new object[] { "Crashlytics", s });
        }
        
        public static void SendLog(string msg)
        {
            // The Android Java classes cannot be reached inside the Editor, so the call is skipped
            // there entirely.
            if (!Application.isEditor)
            {
                try
                {
                    // The using block releases the Java class reference as soon as the single call
                    // returns.
                    using (AndroidJavaClass localClass = new AndroidJavaClass("com.crashlytics.android.Crashlytics"))
                    {
                        localClass.CallStatic("log", new object[] { msg });
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as the Java class not being found, is logged and
                    // swallowed. A crash-reporting call therefore never throws into game code.
                    Log(string.Format("SendLog not working: {0}", ex));
                }
            }
        }
        
        public static void SetInt(string key, int value)
        {
            if (!Application.isEditor)
            {
                try
                {
                    using (AndroidJavaClass localClass = new AndroidJavaClass("com.crashlytics.android.Crashlytics"))
                    {
                        // The key and value are passed as an object array. AndroidJavaClass maps
                        // the boxed int to a Java int argument.
                        localClass.CallStatic("setInt", new object[] { key, value });
                    }
                }
                catch (Exception ex)
                {
                    Log(string.Format("SetInt not working: {0}", ex));
                }
            }
        }
        
        public static void SetBool(string key, bool value)
        {
            if (!Application.isEditor)
            {
                try
                {
                    using (AndroidJavaClass localClass = new AndroidJavaClass("com.crashlytics.android.Crashlytics"))
                    {
                        localClass.CallStatic("setBool", new object[] { key, value });
                    }
                }
                catch (Exception ex)
                {
                    Log(string.Format("SetBool not working: {0}", ex));
                }
            }
        }
        
        public static void SetFloat(string key, float value)
        {
            if (!Application.isEditor)
            {
                try
                {
                    using (AndroidJavaClass localClass = new AndroidJavaClass("com.crashlytics.android.Crashlytics"))
                    {
                        localClass.CallStatic("setFloat", new object[] { key, value });
                    }
                }
                catch (Exception ex)
                {
                    Log(string.Format("SetFloat not working: {0}", ex));
                }
            }
        }
        
        public static void SetString(string key, string value)
        {
            if (!Application.isEditor)
            {
                try
                {
                    using (AndroidJavaClass localClass = new AndroidJavaClass("com.crashlytics.android.Crashlytics"))
                    {
                        localClass.CallStatic("setString", new object[] { key, value });
                    }
                }
                catch (Exception ex)
                {
                    Log(string.Format("SetString not working: {0}", ex));
                }
            }
        }
        
        /// <summary>
        /// Each non-null argument is sent in its own call, and a null argument skips that call. All
        /// three share one class reference. An exception in an earlier call stops the later ones,
        /// because they sit in the same try.
        /// </summary>
        public static void SetUserData(string userId, string userName, string userEmail)
        {
            if (!Application.isEditor)
            {
                try
                {
                    using (AndroidJavaClass localClass = new AndroidJavaClass("com.crashlytics.android.Crashlytics"))
                    {
                        if (userId != null)
                        {
                            localClass.CallStatic("setUserIdentifier", new object[] { userId });
                        }
                        if (userName != null)
                        {
                            localClass.CallStatic("setUserName", new object[] { userName });
                        }
                        if (userEmail != null)
                        {
                            localClass.CallStatic("setUserEmail", new object[] { userEmail });
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log(string.Format("SetString not working: {0}", ex));
                }
            }
        }
    }
}
