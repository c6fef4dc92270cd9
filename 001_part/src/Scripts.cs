/// <summary>
/// Static references the scripts reach each other through. Each script sets its own in Awake.
/// </summary>
public static class Scripts
{
	public static Hammer hammer;
	public static InterfaceScript interfaceScript;
}
