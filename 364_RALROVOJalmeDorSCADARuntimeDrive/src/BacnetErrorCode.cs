/*
 * Specific BACnet error codes, reported under a class from BacnetErrorClass. Members are not in
 * numeric order, and the literals mix hex and decimal, so find a code by its value, not its
 * position. The values run from 0 to 42 with only 33 unused. Each value appears once, so casting a
 * received number back gives exactly one name.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// BacNet error code
    /// </summary>
    public enum BacnetErrorCode
    {
        DeviceBusy = 3,
        ConfigurationInProgress = 0x02,
        OperationalProblem = 0x19,
        Other = 0,
        DynamicCreationNotSupported = 4,
        NoObjectsOfSpecifiedType = 0x11,
        ObjectDeletionNotPermitted = 0x17,
        ObjectIdentifierAlreadyExists = 0x18,
        ReadAccessDenied = 0x1b,
        UnknownObject = 0x1f,
        UnsupportedObjectType = 0x24,
        CharacterSetNotSupported = 0x29,
        InconsistentSelectionCriterion = 8,
        InvalidArrayIndex = 0x2a,
        InvalidDatatype = 9,
        UnknownProperty = 0x20,
        /// <summary>
        /// Written in decimal: 40 is 0x28, which falls between UnknownProperty (0x20) and
        /// ValueOutOfRange (0x25) only in value, not in position.
        /// </summary>
        WriteAccessDenied = 40,
        ValueOutOfRange = 0x25,
        NoSpaceForObject = 0x12,
        NoSpaceToAddListElement = 0x13,
        NoSpaceToWriteProperty = 20,
        AuthenticationFailed = 1,
        IncompatibleSecurityLevels = 6,
        InvalidOperatorName = 0x0c,
        KeyGenerationError = 15,
        PasswordFailure = 0x1a,
        SecurityNotSupported = 0x1c,
        Timeout = 0x1e,
        FileAccessDenied = 5,
        InconsistentParameters = 7,
        InvalidFileAccessMethod = 10,
        InvalidFileStartPosition = 11,
        InvalidParameterDataType = 13,
        InvalidTimeStamp = 14,
        PropertyIsNotAList = 0x16,
        MissingRequiredParameter = 0x10,
        ServiceRequestDenied = 0x1d,
        UnknownVTClass = 0x22,
        UnknownVTSession = 0x23,
        NoVTSessionAvailable = 0x15,
        VTSessionAlreadyClosed = 0x26,
        VTSessionTerminationFailure = 0x27,
    }
}
