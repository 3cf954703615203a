namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Describes, how to design the deserializable class.<br />
    /// It's used for messages, which are not custom methods
    /// </summary>
    public enum ApiMethodResponseKind
    {
        /// <summary>
        /// Returns the scalar value. <br />
        /// Response class needs to have attribute <c>[Serialization.Stj.StjCustomAttribute]</c>
        /// the method <c>Serialization.Stj.StjCustomAttribute.GetReadDefinition()</c>
        /// must returns <c>SerializationStj.Internal.Deserializer.ScalarValueReaderDelegate</c>
        /// </summary>
        Scalar,

        /// <summary>
        /// Returns the object. <br />
        /// Response class needs to have attribute <c>[Serialization.Stj.StjCustomAttribute]</c> and
        /// <c>[Serialization.Stj.StjIgnoreUndefinedProperty]</c>
        /// </summary>
        Object,

        /// <summary>
        ///  Returns the object, which is abstract or has polymorphic inheritence. <br />
        ///  For implementation examples see <c>SerializationStj.Internal.Deserializer.CustomizedPropertyF{TParent}.Read()</c> 
        ///  where is the abstract object is a property of parent object. <br />
        ///  Response class needs to have attribute <c>[Serialization.Stj.StjCustomAttribute]</c> and
        ///  the method <c>Serialization.Stj.StjCustomAttribute.GetReadDefinition()</c>
        ///  must returns <c>SerializationStj.Internal.Deserializer.ScalarValueReaderDelegate</c>.
        /// </summary>
        AbstractObject,

        /// <summary>
        ///  Response is an object, but another design. <br />
        ///  Must contains property Items - array of objects <br />
        ///  Response class needs to have attribute <c>[Serialization.Stj.StjCustomAttribute]</c> 
        ///  and named property <c>Items</c> <br />.
        ///  Deserialization of inner objects are  the same.<br />
        ///  The method <c>Serialization.Stj.StjCustomAttribute.GetReadDefinition()</c>
        /// must returns <c>SerializationStj.Internal.Deserializer.ScalarValueReaderDelegate</c>.
        /// </summary>
        Collection,

        /// <summary>
        ///  Response is an object, but another design. <br />
        ///  Must contains items properites <br />
        ///  Response class needs to have attribute <c>[Serialization.Stj.StjCustomAttribute]</c>. <br />
        ///  Deserialization of inner objects are  the same.<br />
        ///  The method <c>Serialization.Stj.StjCustomAttribute.GetReadDefinition()</c> <br />
        ///  must returns <c>SerializationStj.Internal.Deserializer.ScalarValueReaderDelegate</c>.
        /// </summary>
        Sequence
    }

}
