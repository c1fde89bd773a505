/*
 * Holds one result cell as text, with its column name and data type.
 */
using System.Web;

namespace DataAccess
{
    public class SqlDataCell
    {
        public string Value;
        public string ColumnName;
        public string DataType;
    }
}
