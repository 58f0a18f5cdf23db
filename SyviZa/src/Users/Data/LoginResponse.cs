namespace SyviZa.Users.Data
{
    public struct LoginResponse
    {
        /// <summary>
        /// On success this token is what later calls pass as webToken.
        /// </summary>
        public string Data { get; set; }       // Successful response containing a WebToken
        public bool Success { get; set; }       // Response indicating if the call was successful.            
        public string Message { get; set; }     // Response indicating any extra information.     
        public SyviZa.Data.ValidationError[] Errors { get; set; }   // Response indicating what is invalid on invalid request.        
    }
}
