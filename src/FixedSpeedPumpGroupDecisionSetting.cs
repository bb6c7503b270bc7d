namespace Syrofen.Water.Darwin.Scheduler.Engine.Domain
{
    /// <summary>
    /// The decision type of a pump station decision: its pumps run at fixed or at variable speed.
    /// </summary>
    public enum FixedSpeedPumpGroupDecisionSetting
    {
        FixedSpeedPump = 0,
        VariableSpeedPump = 1
    }
}
