// Plain stand-in for FastReport.NET: the report's dictionary of registered data (tables and relations).
using System.Collections.Generic;
using System.Data;

namespace FastReport
{
    public class DataSourceBase
    {
        public string Name { get; set; }
        public DataTable Table { get; set; }
        public bool Enabled { get; set; }

        /// <summary>The row a DataBand is printing.</summary>
        public DataRow CurrentRow { get; set; }
    }

    public class Relation
    {
        public string Name { get; set; }
        public DataRelation DataRelation { get; set; }
        public DataSourceBase ParentDataSource { get; set; }
        public DataSourceBase ChildDataSource { get; set; }
    }

    public class Dictionary
    {
        public List<DataSourceBase> DataSources { get; } = new List<DataSourceBase>();
        public List<Relation> Relations { get; } = new List<Relation>();

        public DataSourceBase FindDataSource(string name)
        {
            return DataSources.Find(d => d.Name == name);
        }

        public DataSourceBase FindDataSource(DataTable table)
        {
            return DataSources.Find(d => d.Table == table);
        }

        /// <summary>Binds each relation to the data sources of its parent and child tables.</summary>
        public void UpdateRelations()
        {
            foreach (Relation r in Relations)
            {
                r.ParentDataSource = FindDataSource(r.DataRelation.ParentTable);
                r.ChildDataSource = FindDataSource(r.DataRelation.ChildTable);
            }
        }

        internal void Clear()
        {
            DataSources.Clear();
            Relations.Clear();
        }
    }
}
