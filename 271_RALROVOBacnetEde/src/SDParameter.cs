namespace RALROVO.Bacnet.Ede {
    /// <summary>
    /// Stores the Definition of the parameter. Definition as well as Value are strings.
    /// The Value has to be parsed in the integration layer to the desired type
    /// </summary>
    public class SDParameter {
        /// <summary>
        /// Definition and Value are plain public fields that the constructor leaves null, so
        /// callers must set both before use.
        /// </summary>
        public SDParamDefinition Definition;
        public string Value;

        //Constructor
        public SDParameter() {
        }
    }
}
