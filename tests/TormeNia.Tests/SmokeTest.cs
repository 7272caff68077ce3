using System.Data.SQLite;
using Xunit;
public class SmokeTest {
  [Fact] public void Sqlite() {
    using (var c = new SQLiteConnection("Data Source=:memory:")) { c.Open(); var cmd = c.CreateCommand(); cmd.CommandText="select 1+1"; Assert.Equal(2L, cmd.ExecuteScalar()); }
  }
}
