/*
 * Provides the eleven built-in scalar types as singleton type nodes, each pairing a RuntimeType
 * with its lowercase name. The constructor is private, so these static instances are the only ones
 * and can be compared by reference. Two name lookups map a string to an instance or test
 * membership. ComposeType hands back the RuntimeType itself as the type definition without
 * consulting the builder.
 */
using System;
using System.Collections.Generic;

using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel
{
	public class NativeTypeNode : TypeNode
	{
		/* UInt8 -> uint8
		 * UInt16 -> uint16
		 * UInt32 -> uint32
		 * UInt64 -> uint64
		 * 
		 * Int8 -> int8
		 * Int16 -> int16
		 * Int32 -> int32
		 * Int64 -> int64
		 * 
		 * Float32 -> float32
		 * Float64 -> float64
		 * 
		 * Bool -> bool
		 */

		public static readonly NativeTypeNode UInt8  = new NativeTypeNode(RuntimeType.UInt8,   "uint8");
		public static readonly NativeTypeNode UInt16 = new NativeTypeNode(RuntimeType.UInt16,  "uint16");
		public static readonly NativeTypeNode UInt32 = new NativeTypeNode(RuntimeType.UInt32,  "uint32");
		public static readonly NativeTypeNode UInt64 = new NativeTypeNode(RuntimeType.UInt64,  "uint64");
		
		public static readonly NativeTypeNode Int8  = new NativeTypeNode(RuntimeType.Int8,  "int8");
		public static readonly NativeTypeNode Int16 = new NativeTypeNode(RuntimeType.Int16, "int16");
		public static readonly NativeTypeNode Int32 = new NativeTypeNode(RuntimeType.Int32, "int32");
		public static readonly NativeTypeNode Int64 = new NativeTypeNode(RuntimeType.Int64, "int64");
		
		public static readonly NativeTypeNode Float32 = new NativeTypeNode(RuntimeType.Float32, "float32");
		public static readonly NativeTypeNode Float64 = new NativeTypeNode(RuntimeType.Float64, "float64");
		
		public static readonly NativeTypeNode Bool = new NativeTypeNode(RuntimeType.Bool, "bool");
		
		/// <summary>
		/// Lists the same eleven instances, grouped as unsigned, signed, floating point and bool.
		/// </summary>
		public static readonly IEnumerable<NativeTypeNode> NativeTypes = new[] 
		{ 
			UInt8,
			UInt16,
			UInt32,
			UInt64,
			
			Int8,
			Int16,
			Int32,
			Int64,
			
			Float32,
			Float64,
			
			Bool 
		};
		
		public readonly RuntimeType NativeType;

		/// <summary>
		/// Name is the inherited TypeNode name, so lookups and NativeTypes all see the lowercase
		/// spelling.
		/// </summary>
		private NativeTypeNode(RuntimeType nativeType, string name)
		{
			NativeType = nativeType;

			Name = name;
		}
		
		/// <summary>
		/// Matching is exact and case-sensitive, so "UInt8" fails. An unknown or null name sets
		/// typeNode to null and returns false.
		/// </summary>
		public static bool GetNativeTypeFromName(string name, out NativeTypeNode typeNode)
		{
			switch (name)
			{
				case "uint8":
					typeNode = UInt8;
					return true;
				case "uint16":
					typeNode = UInt16;
					return true;
				case "uint32":
					typeNode = UInt32;
					return true;
				case "uint64":
					typeNode = UInt64;
					return true;
				case "int8":
					typeNode = Int8;
					return true;
				case "int16":
					typeNode = Int16;
					return true;
				case "int32":
					typeNode = Int32;
					return true;
				case "int64":
					typeNode = Int64;
					return true;
				case "float32":
					typeNode = Float32;
					return true;
				case "float64":
					typeNode = Float64;
					return true;
				case "bool":
					typeNode = Bool;
					return true;
				default:
					typeNode = default;
					return false;
			}
		}
		
		/// <summary>
		/// Accepts the same eleven names as GetNativeTypeFromName but only reports membership. Both
		/// switches must be updated together when a type is added.
		/// </summary>
		public static bool IsNativeTypename(string name)
		{
			switch (name)
			{
				case "uint8":
				case "int16":
				case "int32":
				case "int64":
				case "uint16":
				case "uint32":
				case "uint64":
				case "int8":
				case "bool":
				case "float32":
				case "float64":
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// No resolution or diagnostics happen here, because a native type always maps directly to
		/// its RuntimeType.
		/// </summary>
		public override ITypeDefinition ComposeType<TBuilder>(TBuilder builder)
			=> NativeType;
	}
}
