namespace Music
{
    /// <summary>
    /// The outcome of an operation: its code, its value, and for a failed HTTP call the body the server answered.
    /// </summary>
    public class OperationResult<T>
    {
        public OperationResult(ResultCode code) : this(code, default, null)
        {
        }

        public OperationResult(ResultCode code, T result, string optionalErrorResponse = null)
        {
            Code = code;
            Result = result;
            OptionalErrorResponse = optionalErrorResponse;
        }

        public ResultCode Code { get; }

        public T Result { get; }

        public string OptionalErrorResponse { get; }
    }

    public class OperationResultException : Exception
    {
        public OperationResultException(ResultCode code) : base(code.ToString())
        {
            Code = code;
        }

        public ResultCode Code { get; }
    }
}
