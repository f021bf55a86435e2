/*
 * Thirteen upgrade kinds, declared in the same order as the thirteen Upgrade methods of the
 * PunManager shown, from Health to GrabRange.
 */
namespace BrutalREPO.Core
{
    // Апгрейды игрока, которые PlayerUpgrades выдаёт через PunManager.
    public enum UpgradeType
    {
        Health,
        Energy,
        ExtraJump,
        MapPlayerCount,
        TumbleLaunch,
        TumbleClimb,
        DeathHeadBattery,
        TumbleWings,
        SprintSpeed,
        CrouchRest,
        GrabStrength,
        ThrowStrength,
        GrabRange
    }
}
