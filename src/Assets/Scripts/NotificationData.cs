/*
 * Holds one local notification's title, message, data and numeric type, and turns them into a
 * SimpleJSON object whose four values are all strings, the type included; Print returns that JSON
 * as text. NotificationsManager reads the same keys back.
 */
using SimpleJSON;

/// <summary>
/// Il contenuto di una notifica locale: titolo, messaggio, dati e tipo (NotificationsManager.Type)
/// </summary>
public class NotificationData
{
    public string title;
    public string message;
    public string data;
    public int type;

    public NotificationData(string title, string message, string data, int type)
    {
        this.title = title;
        this.message = message;
        this.data = data;
        this.type = type;
    }

    public JSONClass ToJSON()
    {
        JSONClass json = new JSONClass();
        json["title"] = title;
        json["message"] = message;
        json["data"] = data;
        json["type"] = type.ToString();
        return json;
    }

    public string Print()
    {
        return ToJSON().ToString();
    }
}
