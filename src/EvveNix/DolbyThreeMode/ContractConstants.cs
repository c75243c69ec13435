namespace EvveNix.DolbyThreeMode
{
    /// <summary>
    /// Application constants.
    /// </summary>
    public sealed class ContractConstants
    {
        /// <summary>
        /// Gets a singleton instance of ContractConstants.
        /// </summary>
        public static ContractConstants Get
        {
            get
            {
                // Built on first access only. Every later call returns that same instance, and the
                // private setters keep its values fixed afterwards.
                if (_contractConstants == null)
                {
                    _contractConstants = new ContractConstants
                    {
                        ContractVersion = _contractVersion,
                        CommandNameGetDolbyThreeMode = _commandGetDolbyThreeMode,
                        DataTypeDolbyThreeModeResponse = _dataTypeDolbyThreeModeResponse
                    };
                }
                return _contractConstants;
            }
        }

        /// <summary>
        /// Gets the internal version of the contract.
        /// </summary>
        public string ContractVersion { get; private set; }

        /// <summary>
        /// The name of contract command to Get Dolby Three Mode.
        /// </summary>
        public string CommandNameGetDolbyThreeMode { get; private set; }

        /// <summary>
        /// The type of the contract data for Dolby Three mode response.
        /// </summary>
        public string DataTypeDolbyThreeModeResponse { get; private set; }

        #region Private Definition

        private static ContractConstants _contractConstants;
        private const string _contractVersion = "1.0.0.0";
        /// <summary>
        /// The plugin entry registers this name as a request command, so renaming it changes which
        /// requests get the Dolby three-mode handler.
        /// </summary>
        private const string _commandGetDolbyThreeMode = "Get-DolbyThreeMode";
        private const string _dataTypeDolbyThreeModeResponse = "DolbyThreeModeResponse";

        #endregion
    }
}
