using System;
using System.Collections.ObjectModel;

namespace Sydevan.Asms2
{
    /// <summary>
    /// The messages shown to the user during this session.
    /// </summary>
    public static class History
    {
        public static readonly ObservableCollection<MessageHistoryItem> historyList = new ObservableCollection<MessageHistoryItem>();
    }

    public class MessageHistoryItem
    {
        public int Id { get; set; }
        public string Message { get; set; }
        public DateTime Time { get; set; }
        public string Type { get; set; }
    }
}
