namespace Sydevan.UI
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
