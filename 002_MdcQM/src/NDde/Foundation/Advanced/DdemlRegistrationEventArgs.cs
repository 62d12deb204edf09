/*
 * Event arguments that carry the name of a DDE service.
 */
namespace NDde.Foundation.Advanced
{
    internal sealed class DdemlRegistrationEventArgs : DdemlEventArgs
    {
        #region Fields

        /// <summary>
        /// The constructor always overwrites this, so a null argument leaves Service null.
        /// </summary>
        string _Service = "";

        #endregion

        #region Constructors
        public DdemlRegistrationEventArgs(string service)
        {
            _Service = service;
        }

        #endregion

        #region Properties

        public string Service
        {
            get
            {
                return _Service;
            }
        }

        #endregion
    }
}
