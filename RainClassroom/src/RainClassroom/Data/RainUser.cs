using Newtonsoft.Json;
using Rain.Data;

namespace RainClassroom
{
    /// <summary>
    /// The teacher signed in through the add-in. The add-in's user JSON fills the RainData base;
    /// the program reads the id as a number and keeps the user's papers and quizzes in PM.
    /// </summary>
    public class RainUser : RainUserBase
    {
        /// <summary>
        /// The numeric form of UserId; -1 while nobody is signed in.
        /// </summary>
        [JsonIgnore]
        public int UserID
        {
            get { return (int)UserIdInt; }
        }

        [JsonIgnore]
        public PaperManager PM { get; private set; }

        public RainUser()
        {
            PM = new PaperManager(this);
        }

        /// <summary>
        /// The papers and quizzes belong to the user who signed out.
        /// </summary>
        public override void Logout()
        {
            base.Logout();
            if (PM != null)
            {
                PM.Clear();
            }
        }
    }
}
