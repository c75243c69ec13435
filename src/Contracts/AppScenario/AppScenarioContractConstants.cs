namespace Evritra.Modern.Contracts.AppScenario
{
    /// <summary>
    /// Constants of the EvveNix app scenario contract.
    /// </summary>
    public sealed class AppScenarioContractConstants
    {
        /// <summary>
        /// Gets a singleton instance of AppScenarioContractConstants.
        /// </summary>
        public static AppScenarioContractConstants Get
        {
            get
            {
                // Built on first read from the private constants below. Later reads return this
                // same instance.
                if (_contractConstants == null)
                {
                    _contractConstants = new AppScenarioContractConstants
                    {
                        ContractVersion = _contractVersion,
                        EvveNixContractName = _evveNixContractName,
                        CommandNameGetTouchScreenState = _commandGetTouchScreenState,
                        CommandNameSetTouchScreenState = _commandSetTouchScreenState,
                        DataTypeTouchScreenState = _dataTypeTouchScreenState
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
        /// The name of the contract.
        /// </summary>
        public string EvveNixContractName { get; private set; }

        /// <summary>
        /// The name of contract command to get the touch screen state.
        /// </summary>
        public string CommandNameGetTouchScreenState { get; private set; }

        /// <summary>
        /// The name of contract command to set the touch screen state.
        /// </summary>
        public string CommandNameSetTouchScreenState { get; private set; }

        /// <summary>
        /// The type of the contract data for the touch screen state.
        /// </summary>
        public string DataTypeTouchScreenState { get; private set; }

        #region Private Definition

        /// <summary>
        /// Null until Get is first read.
        /// </summary>
        private static AppScenarioContractConstants _contractConstants;
        /// <summary>
        /// Sent as ContractVersion in every reply the responder builds except the Dolby three-mode
        /// one, which takes its version from ContractConstants.
        /// </summary>
        private const string _contractVersion = "1.0.0.0";
        private const string _evveNixContractName = "EvveNix";
        private const string _commandGetTouchScreenState = "Get-TouchScreenState";
        private const string _commandSetTouchScreenState = "Set-TouchScreenState";
        /// <summary>
        /// DataType of both the Get and the Set touch screen replies, since Set answers with the
        /// state read back.
        /// </summary>
        private const string _dataTypeTouchScreenState = "TouchScreenState";

        #endregion
    }
}
