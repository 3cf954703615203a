/*
 * Callback signature taking state, result, one extra parameter and an error.
 */
using System;

namespace RALROVO.Db.Server.Engine
{
    internal delegate void ExtendedWaitCallback(Object state, Object result, Object parm1, Exception error);
}
