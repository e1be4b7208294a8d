using Galsarel.App.Common;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// First step of a validation asked before a user action (deleting the account).
    /// </summary>
    public class cSscValidationStep1 : cPageMasterTypeContent
    {
        public enum enCurrentUserPageActionType
        {
            DeleteUserPage
        }

        public enCurrentUserPageActionType CurrentUserPageActionType { get; private set; }

        public void SetCurrentUserPageActionType(enCurrentUserPageActionType actionType)
        {
            CurrentUserPageActionType = actionType;
        }
    }
}
