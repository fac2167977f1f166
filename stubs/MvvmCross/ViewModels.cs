// Stand-in for MvvmCross.Core.ViewModels (MvvmCross is served by no registry here): the members that
// 016 App.cs uses (MvxApplication with Initialize/RegisterAppStart, MvxNavigatingObject, IMvxAppStart).
namespace MvvmCross.Core.ViewModels
{
    public interface IMvxAppStart
    {
    }

    public abstract class MvxNavigatingObject
    {
    }

    public abstract class MvxApplication
    {
        public virtual void Initialize()
        {
        }

        protected void RegisterAppStart(IMvxAppStart appStart)
        {
            // As in MvvmCross, the start object is published in the IoC container.
            MvvmCross.Platform.Mvx.RegisterSingleton(appStart);
        }
    }
}
