/*
 * Callback signature that carries a TimeSpan save delay with a save request.
 */
using System;

namespace RALROVO.EvaluationEngine.FBD {
	public delegate void SetSaveRequestDelegate (TimeSpan save_delay);
	}
