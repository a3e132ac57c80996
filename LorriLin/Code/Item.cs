namespace LorriLin.Code
{
    /// <summary>
    /// Item
    /// </summary>
    public class Item
    {
        /// <summary>
        /// Get and Set Id
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Get and Set Text
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// Get and Set Description
        /// </summary>
        public string Description { get; set; }
    }
}
