// Stand-in for MvvmCross 6 (MvvmCross.Base.MvxSingleton<TInterface>): the last constructed instance is the static Instance.
namespace MvvmCross.Base
{
    public abstract class MvxSingleton<TInterface> where TInterface : class
    {
        protected MvxSingleton()
        {
            Instance = this as TInterface;
        }

        public static TInterface Instance { get; private set; }
    }
}
