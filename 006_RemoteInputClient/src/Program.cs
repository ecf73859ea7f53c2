namespace RemoteInput.Client { static class Program { static void Main() { } } }
