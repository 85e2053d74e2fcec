using Xunit;

// O Xamarin.Forms guarda estado estático (Application.Current, DependencyService): um aparelho por vez.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
