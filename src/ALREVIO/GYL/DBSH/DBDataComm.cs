/*
 * Stores a DataTable supplied at construction in a private field.
 */
using System.Data;

namespace ALREVIO.GYL.DBSH
{
    public class DBDataComm
    {
        //数据表
        private DataTable dtSH;

        public DBDataComm(DataTable dtSH)
        {
            this.dtSH = dtSH;
        }
    }
}
