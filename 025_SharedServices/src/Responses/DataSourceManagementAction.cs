namespace Shared.Services.Responses;

/// <summary>
/// UnKnown is value 0, so an action that was never set reads as UnKnown, not Refreshed.
/// </summary>
public enum DataSourceManagementAction
{
    ///<summary>
    /// Implies that the troubleshooter received a data source management request with 
    /// an invalid source and target.  Thus, one would expect uiInfo to contain this entry
    ///</summary>
    UnKnown,

    ///<summary>
    /// Tells the user interface that the data structures describing the data sources have been refreshed. 
    /// Any cached content describing data sources should be discarded. Future file open requests will 
    /// include new identifiers for the data sources requested.
    ///</summary>
    Refreshed
}
