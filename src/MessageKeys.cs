namespace Syrofen.Water.Darwin.Scheduler.Engine.Domain
{
    /// <summary>
    /// Keys of the user notifications the Scheduler engine raises.
    /// </summary>
    public enum MessageKeys
    {
        SchedulerStudy_MessageKeys_SchedulerStudyScenarioNotFound
    }
}
