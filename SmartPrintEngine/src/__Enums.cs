namespace SmartPrintEngine
{
    public enum PrintQueueItemStatus
    {
        Pending,
        PickUp,
        Printing,
        Done,
        Error,
        Unsupported
    }

    /// <summary>
    /// Ready comes first: the processor's Status starts at the default value.
    /// </summary>
    public enum PrintStatus
    {
        Ready,
        Printing,
        Paused
    }

    public enum MFAProviderType
    {
        None = 0,
        Email,
        SMS,
        Authenticator
    }
}
