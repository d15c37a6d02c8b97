// The start: creates the first scene's objects and steps frames (filled in as the build grows).
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
