namespace BeltaTia.Module
{
    /// <summary>
    /// Event delegate taking a sender and an EventArgsGetProps argument.
    /// </summary>
    public delegate void GetPropsHandler(object sender, EventArgsGetProps e);
}
