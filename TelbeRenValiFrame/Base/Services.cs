using TelbeRen.ValiFrame.Base.UserInteraction;

namespace TelbeRen.ValiFrame.Base.UserInteraction
{
    /// <summary>
    /// How a program shows a message to its user.
    /// </summary>
    public interface IUserInteraction
    {
        void ShowMessage(string message, string caption);
    }
}

namespace TelbeRen.ValiFrame.Base
{
    /// <summary>
    /// The services a program registers at start for the framework and its views to use.
    /// </summary>
    public static class Services
    {
        public static IUserInteraction UserInteraction { get; private set; }

        public static void RegisterUserInteraction(IUserInteraction userInteraction)
        {
            UserInteraction = userInteraction;
        }
    }
}
