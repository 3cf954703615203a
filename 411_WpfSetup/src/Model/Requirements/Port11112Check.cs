/*
 * Checks port 11112 by passing two fixed service name strings and the port to
 * ServiceResolver.RegistryServicePortMethod. The resolver's Result and Hint are then copied onto
 * this object, so their setters notify bound views.
 */
using WpfSetup.Model.Requirements.Resolvers;

namespace WpfSetup.Model.Requirements
{
    public class Port11112Check : RequirementBase, IRequirement
    {
        private RequirementResult _Result;

        private string _Note;

        private string _Hint;

        /// <summary>
        /// The port is held once here and passed to the resolver, while Name repeats it as text, so
        /// both must change together.
        /// </summary>
        private readonly int _PortNumber = 11112;
        public override string Name => "Port 11112";

        public override RequirementResult Result
        {
            get => _Result;
            set
            {
                _Result = value;
                RaisePropertyChanged("Result");
            }
        }

        public string Note
        {
            get => _Note;
            set
            {
                _Note = value;
                RaisePropertyChanged("Note");
            }
        }

        public override string Hint
        {
            get => _Hint;
            set
            {
                _Hint = value;
                RaisePropertyChanged("Hint");
            }
        }

        public override void CheckInternal()
        {
            // The outcome comes entirely from the resolver; this class adds no logic of its own.
            var resolverResult = ServiceResolver.RegistryServicePortMethod("Zalnofen Database", "ZalnofenDB_ZalnofenDB", _PortNumber);
            this.Result = resolverResult.Result;
            this.Hint = resolverResult.Hint;
        }

    }
}
