/*
 * Enumerations for message view button layouts and the result that is chosen.
 */
namespace SelroTor.Models
{
    public enum MessageViewType { 
    YesType, YesNoType, YesNoCancelType
    }
    public enum MessageViewResult { 
    YesResult, NoResult, CancelResult
    }

}
