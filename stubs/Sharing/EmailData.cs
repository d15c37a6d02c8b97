// Stand-in for the OS share/e-mail plug-in: an e-mail to compose.
public class EmailData
{
    public string Subject { get; set; }

    public string Body { get; set; }

    /// <summary>Addresses, comma-separated; empty lets the user fill them in.</summary>
    public string Receivers { get; set; }

    public bool IsHtml { get; set; }
}
