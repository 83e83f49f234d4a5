/*
 * Analytics enums for gender, progression, resource flow and error severity.
 */
using UnityEngine.Events;
using UnityEngine;

namespace GameAnalyticsSDK
{
    /// <summary>
    /// Every enum here sets Undefined = 0, so an unassigned field or default(T) reads as Undefined.
    /// </summary>
    public enum GAGender
    {
        Undefined = 0,
        male,
        female
    }
    // This stray semicolon is an empty declaration, which C# accepts after a type body.
    ;

    /// <summary>
    /// Progression status
    /// </summary>
    public enum GAProgressionStatus
    {
        Undefined = 0,
        Start,
        Complete,
        Fail
    }
    ;

    /// <summary>
    /// Resource flow type
    /// </summary>
    public enum GAResourceFlowType
    {
        Undefined = 0,
        Source,
        Sink
    }
    ;

    public enum GAErrorSeverity
    {
        Undefined = 0,
        Debug,
        Info,
        Warning,
        Error,
        Critical
    }
    ;
}
