/*
 * Holds result rows in a list, with a separate string return value.
 */
using System.Collections.Generic;
using System.Web;

namespace DataAccess
{
    public class SqlDataTable
    {
        public List<SqlDataRow> DataRows;
        public string ReturnValue;
    }
}
