/*
 * Holds the current Account in a settable property, which stays null until assigned.
 */
using DalraRex;
using Client.Data.Portable;

namespace Client.Windows.Common.ContentService
{
    internal class AccountInfo : IAccountInfo
    {
        public Account Account
        {
            get;
            set;
        }
    }
}
