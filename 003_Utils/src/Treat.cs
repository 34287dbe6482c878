/// <summary>
/// The player's stock of one treat; name is the treat id.
/// </summary>
[System.Serializable]
public class Treat
{
    public string name;
    public int amount;

    public Treat(string name)
    {
        this.name = name;
        amount = 0;
    }
}
