/// <summary>
/// Plain holder of a SocialNetwork with ID, name and pic strings; every field is public and stays
/// writable after the constructor sets it.
/// </summary>
public class SocialProfile
{
    public SocialNetwork network;
    public string ID;
    public string name;
    public string pic;

    public SocialProfile(SocialNetwork network, string ID, string name, string pic)
    {
        this.network = network;
        this.ID = ID;
        this.name = name;
        this.pic = pic;
    }
}
