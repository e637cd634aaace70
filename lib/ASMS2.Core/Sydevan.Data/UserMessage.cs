namespace Sydevan.Data
{
    /// <summary>
    /// A message for the user, such as the one a finished action reports.
    /// </summary>
    public class UserMessage
    {
        private UserMessage(string text)
        {
            Text = text;
        }

        public string Text { get; }

        public static UserMessage OK(string text)
        {
            return new UserMessage(text);
        }

        /// <summary>A message shown as a warning.</summary>
        public static UserMessage Warning(string text)
        {
            return new UserMessage("w:" + text);
        }

        public static implicit operator UserMessage(string text)
        {
            return OK(text);
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
