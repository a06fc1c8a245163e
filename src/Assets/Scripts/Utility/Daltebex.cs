/*
 * Helpers shared across the game: small exception types that carry only a message, a random pick
 * among given integers, and extension methods for lists, arrays, JSON arrays, sprites and Unity
 * transforms. The transform setters change one axis of a position or rotation while keeping the
 * other two. They all write through one reused static vector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Daltebex
{
    public class NGUITextException : Exception
    {
        public NGUITextException(){}
        public NGUITextException(string message):base(message){}
    }

   public class GetDataException:Exception
    {
        public GetDataException(){}
        public GetDataException(string message) : base(message){}
    }
    
    public class MergeSNException : Exception
    {
        public MergeSNException() { }
        public MergeSNException(string message) : base(message) { }
    }
    
    public class OnChatReceivedException : Exception
    {
        public OnChatReceivedException() { }
        public OnChatReceivedException(string message) : base(message) { }
    }

    /// <summary>
    /// Random.Range with integer bounds excludes the upper bound, so each passed value is equally
    /// likely; callers must pass at least one value.
    /// </summary>
    public class RRandom
    {
        public static int Range(params int[] values)
        {
            return values[Random.Range(0,values.Length)];
        }

    }

    public static class Extensions
    {
        /// <summary>
        /// Null entries are written as "NULL", so a list of "a", null, "b" prints as "a, NULL, b"
        /// with the default separator.
        /// </summary>
        public static string Print(this List<string> list, string separator = ", ")
        {
            var array = new string[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                array[i] = list[i] != null ? list[i].ToString() : "NULL";
            }
            return string.Join(separator, array);
        }

        /// <summary>
        /// Compares each axis with Mathf.Approximately rather than requiring exact float equality.
        /// </summary>
        public static bool Approximately(this Vector3 a, Vector3 b)
        {
            return Mathf.Approximately(a.x, b.x) && Mathf.Approximately(a.y, b.y) && Mathf.Approximately(a.z, b.z);
        }

        public static bool AddOnce<T>(this List<T> list, T value)
        {
            if (list == null)
                list = new List<T>();
            if (list.Contains(value))
                return false;
            list.Add(value);
            return true;
        }

        /// <summary>
        /// Matches on the card's globalID, so two different Card objects with the same id count as
        /// a match.
        /// </summary>
        public static bool Contains(this List<Card> cards, int card)
        {
            foreach (var c in cards)
            {
                if (c.globalID == card)
                    return true;
            }
            return false;
        }

        public static bool Contains(this JSONArray jsonArray, JSONNode value)
        {
            // Uses reference identity, so a different node holding the same value does not match.
            foreach (JSONNode node in jsonArray)
            {
                if (ReferenceEquals(node, value))
                    return true;
            }
            return false;
        }
        
        /// <summary>
        /// Compares each node's Value string exactly and is case-sensitive.
        /// </summary>
        public static bool Contains(this JSONArray jsonArray, string value)
        {
            foreach (JSONNode node in jsonArray)
            {
                if (node.Value.Equals(value))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Appends ", " after every card, then trims trailing spaces and then trailing commas:
        /// cards 3 and 7 give "3, 7, ", then "3, 7,", then "3, 7". An empty list returns an empty
        /// string.
        /// </summary>
        public static string ListToString(List<TableCard> list)
        {
            var r = string.Empty;
            foreach (var value in list)
            {
                r += value.Card.ToString() + ", ";
            }
            r = r.TrimEnd(' ');
            r = r.TrimEnd(',');
            return r;
        }

        public static bool Contains<T>(this T[] array, T value)
        {
            foreach (var e in array)
            {
                if (e.Equals(value))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first transform whose name matches exactly, or null when none does.
        /// </summary>
        public static Transform FindInArray(this Transform[] array, string name)
        {
            foreach (var e in array)
            {
                if (e.name.Equals(name))
                    return e;
            }
            return null;
        }

        /// <summary>
        /// Scratch vector shared by every Set* method below. Each call overwrites all three
        /// components before assigning, so no value carries over from an earlier call.
        /// </summary>
        private static Vector3 __t = Vector3.one;

        public static void SetPositionX(this Transform t, float x)
        {
            __t.x = x;
            __t.y = t.position.y;
            __t.z = t.position.z;
            t.position = __t;
        }

        public static void SetPositionY(this Transform t, float y)
        {
            __t.x = t.position.x;
            __t.y = y;
            __t.z = t.position.z;
            t.position = __t;
        }

        public static void SetPositionZ(this Transform t, float z)
        {
            __t.x = t.position.x;
            __t.y = t.position.y;
            __t.z = z;
            t.position = __t;
        }

        public static void SetLocalPositionX(this Transform t, float x)
        {
            __t.x = x;
            __t.y = t.localPosition.y;
            __t.z = t.localPosition.z;
            t.localPosition = __t;
        }

        public static void SetLocalPositionY(this Transform t, float y)
        {
            __t.x = t.localPosition.x;
            __t.y = y;
            __t.z = t.localPosition.z;
            t.localPosition = __t;
        }

        public static void SetLocalPositionZ(this Transform t, float z)
        {
            __t.x = t.localPosition.x;
            __t.y = t.localPosition.y;
            __t.z = z;
            t.localPosition = __t;
        }

        /// <summary>
        /// Reading eulerAngles gives Unity's own Euler form, so the two kept axes may come back as
        /// equivalent angles rather than the values originally set.
        /// </summary>
        public static void SetRotationX(this Transform t, float x)
        {
            __t.x = x;
            __t.y = t.eulerAngles.y;
            __t.z = t.eulerAngles.z;
            t.eulerAngles = __t;
        }

        public static void SetRotationY(this Transform t, float y)
        {
            __t.x = t.eulerAngles.x;
            __t.y = y;
            __t.z = t.eulerAngles.z;
            t.eulerAngles = __t;
        }

        public static void SetRotationZ(this Transform t, float z)
        {
            __t.x = t.eulerAngles.x;
            __t.y = t.eulerAngles.y;
            __t.z = z;
            t.eulerAngles = __t;
        }

        public static void SetLocalRotationX(this Transform t, float x)
        {
            __t.x = x;
            __t.y = t.localEulerAngles.y;
            __t.z = t.localEulerAngles.z;
            t.localEulerAngles = __t;
        }

        public static void SetLocalRotationY(this Transform t, float y)
        {
            __t.x = t.localEulerAngles.x;
            __t.y = y;
            __t.z = t.localEulerAngles.z;
            t.localEulerAngles = __t;
        }

        public static void SetLocalRotationZ(this Transform t, float z)
        {
            __t.x = t.localEulerAngles.x;
            __t.y = t.localEulerAngles.y;
            __t.z = z;
            t.localEulerAngles = __t;
        }

        /// <summary>
        /// Same first-match-by-name lookup as FindInArray, for sprites, returning null on no match.
        /// </summary>
        public static Sprite Find(this Sprite[] sprite, string name)
        {
            foreach (var e in sprite)
            {
                if (e.name.Equals(name))
                    return e;
            }
            return null;
        }
    }
}
