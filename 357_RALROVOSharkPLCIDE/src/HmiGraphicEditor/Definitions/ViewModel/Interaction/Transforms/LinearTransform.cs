namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Transforms
{
    /// <summary>
    /// This instance describes a strictly linear mapping of values of the form: 
    /// <code>
    ///  var tf = new LinearTransform { Min = 0, Max = 10, Q = 1, K = 100 };
    /// tf.Apply(4) == 401;
    /// </code>
    /// </summary>
    public sealed class LinearTransform
    {
        /// <summary>
        /// Lower limit of the input range used by this transformation.
        /// </summary>
        public double Min;

        /// <summary>
        /// Upper limit of the input range used by this transformation.
        /// </summary>
        public double Max;

        /// <summary>
        /// Coefficient of the linear mapping.
        /// </summary>
        public double K;

        /// <summary>
        /// Constant term of the linear mapping.
        /// </summary>
        public double Q;
      
        /// <summary>
        /// Linear mapping <paramref name="x"/>*<see cref="K"/> + <see cref="Q"/>.
        /// </summary>
        public double Apply(double x)
        {
            // Apply does not consult Min or Max. Inputs outside that range are mapped without
            // clamping.
            return x*this.K + this.Q;
        }
    }
}
