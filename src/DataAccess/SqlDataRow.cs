/*
 * Groups the cells of one result row into a list.
 */
using System.Collections.Generic;
using System.Web;

namespace DataAccess
{
    public class SqlDataRow
    {
        public List<SqlDataCell> DataCells;
    }
}
