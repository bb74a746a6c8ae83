/// <summary>
/// Holds the callback type used to report a human task's status.
/// </summary>
public class ListenerEvent
{
    public delegate void OnTaskChanged(TaskStatus task);
}
