namespace SyviZa.Users.Data
{
    public struct GetAccountResponse
    {
        /// <summary>
        /// Data is null when the call fails, so check Success first.
        /// </summary>
        public ResponseAccount? Data { get; set; }           // Successful response containing account information.
        public bool Success { get; set; }           // Response indicating if the call was successful.
        public string Message { get; set; }         // Response indicating any extra information.
        public SyviZa.Data.ValidationError[] Errors { get; set; }       // Response indicating what is invalid on invalid request.
    }
}
