// The example host: loads the plug-in as a CAD program does and calls its LISP functions.
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
