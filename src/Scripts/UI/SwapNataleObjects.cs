/*
 * Each time the object is enabled, turns on the natale objects and turns off the normale ones
 * while the date of AppLoader.SafeNow is on or before that of NataleExpireDate, and does the
 * reverse afterwards; null entries are skipped.
 */
using UnityEngine;

public class SwapNataleObjects : MonoBehaviour
{
    public GameObject[] natale;
    public GameObject[] normale;

    void OnEnable()
    {
        bool flag = AppLoader.SafeNow.Date <= AppLoader.NataleExpireDate.Date;
        if (this.natale != null)
        {
            foreach (GameObject obj2 in this.natale)
            {
                if (obj2 != null)
                {
                    obj2.SetActive(flag);
                }
            }
            foreach (GameObject obj3 in this.normale)
            {
                if (obj3 != null)
                {
                    obj3.SetActive(!flag);
                }
            }
        }
        else
        {
            // With no natale array, the normale objects are switched on whatever the date.
            foreach (GameObject obj4 in this.normale)
            {
                if (obj4 != null)
                {
                    obj4.SetActive(true);
                }
            }
        }
    }
}
