namespace NetworkTypes
{
    /// <summary>
    /// The int form is sent, so new values go at the end.
    /// </summary>
    public enum ResponseCode
    {
        Succeeded,
        BadRequest,
        UnexpectedError,
        VerificationRequired,
        UserDoesNotExist,
        InvalidDisplayName,
        UpdateRequired,

        // The names the client uses for the same numbers.
        OK = Succeeded,
        ServerError = UnexpectedError,
        EmailNotVerified = VerificationRequired,
        TooOld = UpdateRequired
    }
}
