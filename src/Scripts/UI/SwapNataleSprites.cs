/*
 * Each time it is enabled, sets the sprite name to natale while today is on or before
 * NataleExpireDate's date, and otherwise to normale, which is also used when natale is empty.
 */
using UnityEngine;

[RequireComponent(typeof(UISprite))]
public class SwapNataleSprites : MonoBehaviour
{
    public string natale;
    public string normale;
    UISprite s;

    void Awake()
    {
        this.s = base.GetComponent<UISprite>();
    }

    void OnEnable()
    {
        bool flag = AppLoader.SafeNow.Date <= AppLoader.NataleExpireDate.Date;
        if (!string.IsNullOrEmpty(this.natale))
        {
            this.s.spriteName = flag ? this.natale : this.normale;
        }
        else
        {
            this.s.spriteName = this.normale;
        }
    }
}
