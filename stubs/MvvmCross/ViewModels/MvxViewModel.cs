// Stand-in for MvvmCross 6 view models (MvvmCross.ViewModels: IMvxViewModel, IMvxViewModel<TParameter>, MvxViewModel,
// MvxViewModelRequest): lifecycle entry points the navigation service calls, and the bundle-to-Init call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.Core;

namespace MvvmCross.ViewModels
{
    public interface IMvxViewModel
    {
        void ViewAppeared();
        void ViewDisappeared();
        void Init(IMvxBundle parameters);
        void ReloadState(IMvxBundle state);
        void SaveState(IMvxBundle state);
        void Prepare();
        Task Initialize();
    }

    public interface IMvxViewModel<in TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        protected MvxViewModel()
        {
        }

        public virtual void ViewAppeared()
        {
        }

        public virtual void ViewDisappeared()
        {
        }

        public void Init(IMvxBundle parameters)
        {
            InitFromBundle(parameters);
        }

        public void ReloadState(IMvxBundle state)
        {
            ReloadFromBundle(state);
        }

        public void SaveState(IMvxBundle state)
        {
            SaveStateToBundle(state);
        }

        public virtual void Prepare()
        {
        }

        public virtual Task Initialize()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Calls every public method named Init (other than Init(IMvxBundle)), including base-class ones
        /// hidden with new, those declared in the most derived class first. A single class-typed
        /// parameter (not string) is read from the bundle as a whole object; otherwise each parameter
        /// takes the bundle value under its name, parsed to its type, or its default value when the
        /// bundle lacks it. Returned tasks are not awaited.
        /// </summary>
        protected virtual void InitFromBundle(IMvxBundle parameters)
        {
            IEnumerable<MethodInfo> initMethods = GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == "Init" && !m.IsAbstract && !m.ContainsGenericParameters)
                .Where(m => m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[] { typeof(IMvxBundle) }) == false)
                .OrderByDescending(m => InheritanceDepth(m.DeclaringType))
                .ToList();
            foreach (MethodInfo method in initMethods)
            {
                method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, ArgumentsFrom(parameters, method.GetParameters()), null);
            }
        }

        protected virtual void ReloadFromBundle(IMvxBundle state)
        {
        }

        protected virtual void SaveStateToBundle(IMvxBundle bundle)
        {
        }

        private static object[] ArgumentsFrom(IMvxBundle bundle, ParameterInfo[] parameters)
        {
            if (parameters.Length == 1 && parameters[0].ParameterType.IsClass && parameters[0].ParameterType != typeof(string))
            {
                return new[] { bundle.Read(parameters[0].ParameterType) };
            }

            IMvxStringToTypeParser parser = MvxSingletonCache.Initialize().Parser;
            return parameters.Select(p =>
            {
                if (bundle.Data.TryGetValue(p.Name, out string raw))
                {
                    return parser.ReadValue(raw, p.ParameterType, p.Name);
                }

                if (p.HasDefaultValue)
                {
                    return p.DefaultValue;
                }

                return p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null;
            }).ToArray();
        }

        private static int InheritanceDepth(Type type)
        {
            int depth = 0;
            for (Type t = type.BaseType; t != null; t = t.BaseType)
            {
                depth++;
            }

            return depth;
        }
    }

    public class MvxViewModelRequest
    {
        /// <summary>
        /// The presentation bundle is accepted for the call shape; there is no presenter to read it.
        /// </summary>
        public MvxViewModelRequest(Type viewModelType, IMvxBundle parameterBundle, IMvxBundle presentationBundle)
        {
            ViewModelType = viewModelType;
            ParameterValues = parameterBundle?.Data;
        }

        public Type ViewModelType { get; set; }

        public IDictionary<string, string> ParameterValues { get; set; }
    }
}
