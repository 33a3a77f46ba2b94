namespace Care_Logger.Views
{
    /// <summary>
    /// A life-story topic in the topics list.
    /// </summary>
    public class LifeStoryDisplay
    {
        public int ID { get; set; }
        public string Description { get; set; }
    }
}
