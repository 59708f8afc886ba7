/*
 * Status codes grouped by hundreds as in HTTP: 200s success, 400s input errors, 500s server,
 * account and transfer failures, 700s patching.
 */
namespace zendeNex {
    public enum ZendenexStatusCode {
        None = 0,
        Ok = 200,
        PatchAvailable = 201,
        InvalidInput = 400,
        /// <summary>
        /// Unlike HTTP, 401 to 404 here mean format and size problems, not authorization or missing
        /// resources.
        /// </summary>
        InvalidUsernameFormat = 401,
        InvalidPasswordFormat = 402,
        TooManyFiles = 403,
        FileSizeLimitExceeded = 404,
        InvalidOffset = 405,
        UnknownServerError = 500,
        UsernameInUse = 501,
        UsernameBlackListed = 502,
        PhoneNumberInUse = 503,
        PhoneNumberBlackListed = 504,
        DeviceActivationFailure = 505,
        AccountSubscriptionFailure = 506,
        AccountSignInError = 520,
        AccountSignInStillUnverified = 521,
        GeneralTransferError = 530,
        TransferVerificationFailure = 531,
        TransferedFileTooLowResolution = 532,
        PatchRequired = 701,
    }
}
