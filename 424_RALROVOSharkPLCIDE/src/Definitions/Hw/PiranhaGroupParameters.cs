/*
 * Piranha group settings that return PiranhaProtocol.Key as their protocol and name
 * PiranhaDataPointParameters as the parameter type to match.
 */
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class PiranhaGroupParameters: GroupParameters
    {
        public override Protocol DefiningProtocol
        {
            get { return PiranhaProtocol.Key; }
        }

        public override Type MatchParameterType
        {
            get { return typeof(PiranhaDataPointParameters); }
        }

        public PiranhaGroupParameters()
        {
        }
    }
}
