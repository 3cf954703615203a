/*
 * Lists four name kinds with explicit values, None 0, Root 1, ArrayItem 2 and Property 3, so a
 * zero-initialized value reads as None.
 */
using RALROVO.Core.JPath.Tokens;
using RALROVO.Core.Nt.Collections;
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace RALROVO.Core.JPath {
	public enum NameType {
		None               = 0,
		Root               = 1,
		ArrayItem          = 2,
		Property           = 3
	}
}
