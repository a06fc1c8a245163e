/*
 * A yes/no dialog: Show stores the question and both callbacks, then activates the object so
 * OnEnable copies Text into the label. Each button calls UIManager.HideConfirm first and then runs
 * its callback if one is set.
 */
using UnityEngine;

public class ConfirmationPopup : MonoBehaviour
{
    public EventDelegate OnYes;

    public EventDelegate OnNo;
    
    UILabel question;

    public string Text = string.Empty;

    void Awake()
    {
        Transform tr = transform;
        question = tr.Find("Question").GetComponent<UILabel>();
    }

	public void YesClick()
    {
        UIManager.HideConfirm();

        if (OnYes != null)
        {
            OnYes.Execute();
        }
    }

    public void NoClick()
    {
        UIManager.HideConfirm();

        if (OnNo != null)
        {
            OnNo.Execute();
        }
    }

    /// <summary>
    /// Runs on every activation, so Text must be assigned before SetActive(true).
    /// </summary>
    void OnEnable()
    {
        question.text = Text;
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }
    public void Show(string text, EventDelegate OnYes, EventDelegate OnNo)
    {
        Text = text;

        this.OnNo = OnNo;
        this.OnYes = OnYes;

        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
