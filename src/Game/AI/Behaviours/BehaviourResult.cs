namespace Game.AI.Behaviours {
    /// <summary>
    /// Outcome of a behaviour; InProgress, the default, until the behaviour sets another.
    /// </summary>
    public enum BehaviourResult {
        InProgress,
        Success,
        Failure
    }
}
