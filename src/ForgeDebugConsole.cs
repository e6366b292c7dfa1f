// The developer console's input gate. This build ships no console and nothing opens one, so it
// never owns the keyboard.
public static class ForgeDebugConsole
{
    public static bool BlocksInput=>false;
}
