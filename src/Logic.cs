/*
 * Ties one Parameters instance and one DbMethods over the connection string together.
 */
namespace time.track.logic
{
    public class Logic
    {
        public Parameters Parameters { get; set; }
        public DbMethods DbMethods { get; private set; }

        public Logic(string connectionString)
        {
            Parameters = new Parameters();
            DbMethods = new DbMethods(connectionString);
        }
    }
}
