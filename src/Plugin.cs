using System;
using System.Linq;
using System.Reflection;
using SMath.Manager;
using SMath.Math;

namespace StatisticalTools
{
    /// <summary>
    /// The class the host creates: it lists the help of every function of this assembly and hands
    /// each term the host gives it to the function class whose IsSupport accepts it.
    /// </summary>
    public class Plugin : IPlugin
    {
        private delegate bool Evaluation(Term root, Term[][] args, ref Store store, ref Term[] result);

        // Every function class: those with a static IsSupport(Term).
        private static readonly Type[] FunctionClasses = typeof(Plugin).Assembly.GetTypes()
            .Where(type => type.GetMethod("IsSupport", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(Term) }, null) != null)
            .OrderBy(type => type.FullName).ToArray();

        public TermInfo[] TermInfos => FunctionClasses
            .SelectMany(type => type.GetMethods().Where(method => method.Name.StartsWith("GetTermInfos")).OrderBy(method => method.Name))
            .Select(method => (TermInfo)method.Invoke(null, null)).ToArray();

        public bool IsSupport(Term root)
        {
            return Find(root) != null;
        }

        public bool LowLevelEvaluation(Term root, Term[][] args, ref Store store, ref Term[] result)
        {
            MethodInfo method = Find(root).GetMethod("LowLevelEvaluation");

            return ((Evaluation)Delegate.CreateDelegate(typeof(Evaluation), method))(root, args, ref store, ref result);
        }

        private static Type Find(Term root)
        {
            return FunctionClasses.FirstOrDefault(type => (bool)type.GetMethod("IsSupport").Invoke(null, new object[] { root }));
        }
    }
}
