using System;
using System.Reflection.Emit;
using System.Reflection;

namespace RALROVO.Core.VisitorPattern
{
    /// <summary>
    /// Visitor interface provides a mechanism to access contents of graph structured objects.
    /// </summary>
    public interface IVisitor
    {
        /// <summary>
        /// If this method returns false, graph traversal terminates. this prevents going into sub children.
        /// </summary>
        /// <param name="o">Object being visited</param>
        /// <returns>return true to access child object</returns>
        bool OnVisiting(object o);


        /// <summary>
        /// Child objects are visited on same order this method is called.
        /// </summary>
        /// <param name="o">Object being visited</param>
        void OnVisited(object o);
    }





    #region Visitor Pattern Hepler Structures

    /// <summary>
    /// Pairs a reflected visitor method with a delegate that calls it, so one lookup can be reused.
    /// </summary>
    internal struct OnVisitingMethodCacheItem
    {
        public MethodInfo Method;
        public OnVisitingDelegate MethodCall;
    }

    internal struct OnVisitedMethodCacheItem
    {
        public MethodInfo Method;
        public OnVisitedDelegate MethodCall;
    }
    #endregion

    #region Delegates

    /// <summary>
    /// Takes the target instance and the call's arguments as an array, in the style of
    /// MethodInfo.Invoke.
    /// </summary>
    internal delegate object OnVisitingDelegate(object instance, object[] o);
    internal delegate object OnVisitedDelegate(object instance, object[] o);
    #endregion
}
