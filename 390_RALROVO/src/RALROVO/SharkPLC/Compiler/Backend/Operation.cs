using System;
using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.Ast;

namespace RALROVO.SharkPLC.Compiler.Backend
{
    /// <summary>
    /// List of IL opcodes.
    /// </summary>
    public enum Operation
    {
        /// <summary>
        /// Load constant value.
        /// </summary>
        Constant,
        /// <summary>
        /// Call operation with fast calling convention parameters.
        /// </summary>
        Call, 
        /// <summary>
        /// Push call argument address into effective argument stack.
        /// </summary>
        Argument,
        /// <summary>
        /// Load an address of an object.
        /// </summary>
        LoadAddress,
        /// <summary>
        /// Access field of an object.
        /// </summary>
        ArrayAccess,
        /// <summary>
        /// Store a value.
        /// </summary>
        Store,
        /// <summary>
        /// Convert primitive value to primitive value.
        /// </summary>
        Cast,
        /// <summary>
        /// Label.
        /// </summary>
        Label,
        /// <summary>
        /// Jump.
        /// </summary>
        Jump,
        /// <summary>
        /// Jump if true.
        /// </summary>
        JumpIf,
        /// <summary>
        /// Jump if false.
        /// </summary>
        JumpIfNot,
        /// <summary>
        /// Discard the last object on the stack.
        /// </summary>
        Discard,
        /// <summary>
        /// Get the pointed value. 
        /// Applies to pointer type only.
        /// </summary>
        Deref,
        /// <summary>
        /// Block with internal evaluation stack.
        /// </summary>
        Block,
        /// <summary>
        /// Fetch variable instance or indicator that variable is in pointer form.
        /// </summary>
        This,
        /// <summary>
        /// Test for value in a specified list.
        /// </summary>
        Test,
        /// <summary>
        /// Test value in range.
        /// </summary>
        TestRange,
        /// <summary>
        /// Duplicate topmost item on the evaluation stack.
        /// </summary>
        Duplicate,
        /// <summary>
        /// Perform RETURN statement.
        /// </summary>
        Return,
        /// <summary>
        /// Debug information handler.
        /// </summary>
        DebugInfo,
        /// <summary>
        /// Operations the sasm translator names (and emits nothing for) but which came with no IF
        /// class; written from that switch.
        /// </summary>
        ControlFlow,
        ArrayInit,
        SlicedLoad,
        SlicedStore,
        ReferenceTo
    }
}
