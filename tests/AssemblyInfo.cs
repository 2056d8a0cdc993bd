using Xunit;

// The tests set process-wide environment variables (IIS_APPLICATIONHOST_CONFIG, EVBEDEX_LICENSE_API_URL) and capture the console
[assembly: CollectionBehavior(DisableTestParallelization = true)]
