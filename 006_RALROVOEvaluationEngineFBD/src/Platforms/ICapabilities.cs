/*
 * Per-platform query surface: which node and TCP message types it supports, whether only
 * simplified login exists, and two length limits.
 */
using System;

namespace RALROVO.EvaluationEngine.FBD.Platforms
{
    public interface ICapabilities
    {
        bool SupportsFunctionNode(string node_type_name);
        bool OnlySimplifiedLoginAvailable
        {
            get;
        }

        bool SupportsTCPCommunicationMessage(String message_type_name);
        int MaxRequestDataLen
        {
            get;
        }
        int MaxSetValuesLen
        {
            get;
        }
    }
}
