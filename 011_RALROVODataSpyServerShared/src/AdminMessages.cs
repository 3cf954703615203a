/*
 * Defines the JSON request and response shapes exchanged with the Data Spy admin API. Every
 * request derives from AdminInputMessage, so it carries admin Credentials. Every response derives
 * from AdminOutputMessage, whose Error field holds a status code and message even on success. Each
 * response type has a parameterless constructor that starts in the OK state and a bool constructor
 * that picks OK or invalid credentials. Handlers can then overwrite the status through the
 * SetResult methods.
 */
using System;
using System.Text.Json.Serialization;

namespace RALROVO.DataSpy.Server.Shared
{
    public class AdminCredentials
    {
        [JsonPropertyName("User")]
        public string? User { get; set; }

        [JsonPropertyName("Password")]
        public string? Password { get; set; }
    }

    /// <summary>
    /// Outer envelope that puts the actual request under the JSON key "msg".
    /// </summary>
    public class AdminMessageInputWarpper<T>
        where T: AdminInputMessage
    {
        [JsonPropertyName("msg")]
        public T Message { get; set; }
    }

    public abstract class AdminInputMessage
    {
        [JsonPropertyName("Credentials")]
        public AdminCredentials Credentials { get; set; }
    }


    /// <summary>
    /// Error is filled in by every constructor, so a freshly built response never has a null
    /// status.
    /// </summary>
    public abstract class AdminOutputMessage
    {
        [JsonPropertyName("Error")]
        public AdminResponseError? Error { get; set; }
        /// <summary>
        /// Chains to this(true), which already sets OK, then sets OK again in its body.
        /// </summary>
        private AdminOutputMessage() : this(true)
        {
            SetResultOk();
        }
        public AdminOutputMessage(bool success)
        {

            // true produces code "0;OK" and false produces "100;InvalidCredentials"; no other
            // status is reachable through this constructor.
            if (success)
            {
                SetResultOk();
            }
            else
            {
                SetResultInvalidCredentials();
            }
        }

        public void SetResultInvalidCredentials()
        {
            // Codes use the form "number;name", pairing a numeric code with a readable label.
            Error = new AdminResponseError
            {
                Code = "100;InvalidCredentials",
                Message = "Bad credentials."
            };
        }

        public void SetResultOk()
        {
            Error = new AdminResponseError
            {
                Code = "0;OK",
                Message = "Success."
            };
        }

        /// <summary>
        /// The exception's own message text becomes the response message, so it is sent to the
        /// caller.
        /// </summary>
        public void SetResultException(Exception exc)
        {
            Error = new AdminResponseError
            {
                Code = "1000;UnhandledException",
                Message = exc.Message
            };
        }
    }

    public class CheckCredentialsInputMessage : AdminInputMessage
    {
    }
    
    public class CheckCredentialsOutputMessage : AdminOutputMessage
    {
        /// <summary>
        /// A public parameterless constructor lets JsonSerializer create the object; an "Error"
        /// value in the JSON then replaces the default OK status.
        /// </summary>
        public CheckCredentialsOutputMessage() : base(true) { }
        /// <inheritdoc cref="AdminOutputMessage.AdminOutputMessage(bool)"/>
        public CheckCredentialsOutputMessage(bool success) : base(success) { }
    }

    
    public class CheckChannelCredentialsInputMessage : AdminInputMessage
    {
        [JsonPropertyName("ChannelIdAndCredentials")]
        public ChannelIdAndCredentials? ChannelIdAndCredentials { get; set; }
    }
    
    public class CheckChannelCredentialsOutputMessage : AdminOutputMessage
    {
        [JsonPropertyName("ValidCredentials")]
        public bool ValidCredentials { get; set; }

        public CheckChannelCredentialsOutputMessage() : base(true) { }
        /// <inheritdoc cref="AdminOutputMessage.AdminOutputMessage(bool)"/>
        public CheckChannelCredentialsOutputMessage(bool success) : base(success) { }
    }

    public class GetAllChannelsInputMessage : AdminInputMessage
    {
    }
    
    public class GetAllChannelsOutputMessage : AdminOutputMessage
    {
        [JsonPropertyName("Channels")]
        public AdminChannel[]? Channels { get; set; }

        public GetAllChannelsOutputMessage() : base(true) { }
        /// <inheritdoc cref="AdminOutputMessage.AdminOutputMessage(bool)"/> 
        public GetAllChannelsOutputMessage(bool success) : base(success) { }
    }

    public class GetAllOperatingParametersInputMessage : AdminInputMessage
    {
    }

    public class GetAllOperatingParametersOutputMessage : AdminOutputMessage
    {
        /// <summary>
        /// The JSON key "OpParams" differs from the C# property name Parameters.
        /// </summary>
        [JsonPropertyName("OpParams")]
        public AdminOpParam[]? Parameters { get; set; }


        public GetAllOperatingParametersOutputMessage() : base(true) { }
        /// <inheritdoc cref="AdminOutputMessage.AdminOutputMessage(bool)"/> 
        public GetAllOperatingParametersOutputMessage (bool success) : base(success) { }

    }

    public class SetClientEngineConfigurationInputMessage : AdminInputMessage
    {
        [JsonPropertyName("CurrentChannelId")]
        public string? CurrentChannelId { get; set; }

        [JsonPropertyName("Configuration")]
        public ClientEngineConfiguration? Configuration { get; set; }


    }

    public class SetClientEngineConfigurationOutputMessage : AdminOutputMessage
    {
        public SetClientEngineConfigurationOutputMessage() : base (true) {  }
        /// <inheritdoc cref="AdminOutputMessage.AdminOutputMessage(bool)"/> 
        public SetClientEngineConfigurationOutputMessage(bool success) : base(success) {  }
    }
}
