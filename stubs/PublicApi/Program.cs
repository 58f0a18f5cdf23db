// Stand-in for the public web API (see PublicApiServer). Start it with
//   dotnet run --project stubs/PublicApi -- --urls http://127.0.0.1:5080
// and optionally --Seed=<seed.json> and --Files=<folder>.
PublicApi.PublicApiServer.Build(args).Run();
