namespace Game.Facebook {
    /// <summary>
    /// The player's own Facebook data.
    /// </summary>
    public class FacebookUser {
        public long FacebookId;
        public string Name;
        public string Picture;
    }
}
