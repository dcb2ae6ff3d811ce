// The store interfaces are used without their namespaces by the repositories and services.
global using Stores.Content;
global using Stores.Disposable;
global using Stores.Files;
global using Stores.Operations;
global using Stores.Paths;
global using Stores.Services;
