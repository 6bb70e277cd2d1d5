using Xunit;

// Every test shares the one database and the signed-in session (SessionManager is static), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
