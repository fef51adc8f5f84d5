namespace Game.Abilities {
    /// <summary>
    /// Бонус
    /// </summary>
    public class BonusAbility : AbilityBase {
    }
}
