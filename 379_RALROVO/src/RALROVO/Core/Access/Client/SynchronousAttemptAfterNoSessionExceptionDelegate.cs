namespace RALROVO.Core.Access.Client
{
    /// <summary>
    /// Deleágt pro znovuvolání metody po vyhození NoSessioException třídou RetryMethodCallLoop. Měla by obsahovat volání opakované operace.
    /// </summary>
    /// <returns>Návratová hodnota opakované operace</returns>
    public delegate object SynchronousAttemptAfterNoSessionExceptionDelegate();
}
