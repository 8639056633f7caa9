/*
 * Job filter that controls how long jobs in a final state stay in storage. A RetentionDays other
 * than Infinite sets the expiration timeout when a matching final state is applied. The default
 * Infinite instead swaps a matching final candidate for NoExpireFinalState during election, so no
 * expiration is set.
 */
using Extensions.Hangfire.States;

using Hangfire.Common;
using Hangfire.States;
using Hangfire.Storage;

using System;

namespace Extensions.Hangfire.Filters;

public class RetentionAttribute : JobFilterAttribute, IApplyStateFilter, IElectStateFilter
{
    public const int Infinite = -1;

    public int RetentionDays { get; set; } = Infinite;

    public string StateName { get; set; }

    public void OnStateApplied(ApplyStateContext context, IWriteOnlyTransaction transaction)
    {
        if(RetentionDays != Infinite && ShouldApply(context.NewState))
        {
            context.JobExpirationTimeout = TimeSpan.FromDays(RetentionDays);
        }
    }

    public void OnStateUnapplied(ApplyStateContext context, IWriteOnlyTransaction transaction)
    {
    }

    public void OnStateElection(ElectStateContext context)
    {
        if(RetentionDays == Infinite && ShouldApply(context.CandidateState))
        {
            context.CandidateState = new NoExpireFinalState(context.CandidateState);
        }
    }

    /// <summary>
    /// Matches final states other than Deleted, and only the named state when StateName is set; for
    /// example, StateName "Succeeded" leaves other final states alone.
    /// </summary>
    private bool ShouldApply(IState currentState)
    {
        return
            currentState.IsFinal &&
            currentState.Name != DeletedState.StateName &&
            (StateName == null || StateName == currentState.Name);
    }
}
