using System;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.ImageParser.TypeModel
{
	public interface IPrimitiveType : ITypeDefinition
	{
		Type ClrType { get; }

		/// <summary>
		/// Calls back Dispatch with the concrete CLR type, so the caller can do generic work
		/// without boxing or a type switch. The dispatcher is a struct passed by ref, so any state
		/// it changes is seen by the caller.
		/// </summary>
		TResult DispatchTo<TDispatcher, TResult>(ref TDispatcher dispatcher) where TDispatcher : struct, IPrimitiveTypeDispatcher<TResult>;

		void DispatchTo<TDispatcher>(ref TDispatcher dispatcher) where TDispatcher : struct, IPrimitiveTypeDispatcher;
	}

	/// <summary>
	/// The primitive whose values are held as TClrType.
	/// </summary>
	public interface IPrimitiveType<TClrType> : IPrimitiveType where TClrType : unmanaged
	{
	}

	/// <summary>
	/// The primitive whose values are held as TClrType, named with its own implementing type
	/// (the IDE's transform type declares itself so).
	/// </summary>
	public interface IPrimitiveType<TClrType, TSelf> : IPrimitiveType<TClrType> where TClrType : unmanaged
	{
	}

	/// <summary>
	/// Для работы с <see cref="IPrimitiveType"/> используйте структуру с
	/// реализацией этого интерфейса и вызов <see cref="IPrimitiveType.DispatchTo{TDispatcher}"/>
	/// или <see cref="IPrimitiveType.DispatchTo{TDispatcher,TResult}"/>
	/// </summary>
	public interface IPrimitiveTypeDispatcher
	{
		/// <summary>
		/// TClrType is the unmanaged CLR type that matches the primitive.
		/// </summary>
		void Dispatch<TClrType>(IPrimitiveType<TClrType> type) where TClrType : unmanaged;
	}

	/// <summary>
	/// Для работы с <see cref="IPrimitiveType"/> используйте структуру с
	/// реализацией этого интерфейса и вызов <see cref="IPrimitiveType.DispatchTo{TDispatcher}"/>
	/// или <see cref="IPrimitiveType.DispatchTo{TDispatcher,TResult}"/>
	/// </summary>
	public interface IPrimitiveTypeDispatcher<out TResult>
	{
		TResult Dispatch<TClrType>(IPrimitiveType<TClrType> type) where TClrType : unmanaged;
	}
}
