namespace cydalix.client
{
    /// <summary>
    /// Values are implicit, so inserting or reordering members changes the numbers of every later
    /// right.
    /// </summary>
    public enum SwivelUserRight
    {
        /// <summary>
        /// Dual Channel
        /// </summary>
        dual,
        /// <summary>
        /// helpdesk
        /// </summary>
        helpdesk,
        /// <summary>
        /// Pinless
        /// </summary>
        pinless,
        /// <summary>
        /// Single Channel
        /// </summary>
        single,
        /// <summary>
        /// Swivelet
        /// </summary>
        swivlet
    }
}
