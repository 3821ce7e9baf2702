// Stand-in for Prism's view-model locator: keeps the default resolvers the application sets. No view here asks the locator to wire its view model, so nothing reads them.
namespace Prism.Mvvm
{
    public static class ViewModelLocationProvider
    {
        private static Func<Type, Type> defaultViewTypeToViewModelTypeResolver;
        private static Func<object, Type> defaultViewToViewModelTypeResolver;

        public static void SetDefaultViewTypeToViewModelTypeResolver(Func<Type, Type> viewTypeToViewModelTypeResolver) =>
            defaultViewTypeToViewModelTypeResolver = viewTypeToViewModelTypeResolver;

        public static void SetDefaultViewToViewModelTypeResolver(Func<object, Type> viewToViewModelTypeResolver) =>
            defaultViewToViewModelTypeResolver = viewToViewModelTypeResolver;
    }
}
