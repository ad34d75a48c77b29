namespace Cybeno.SMS.Service {
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	
	
	/// <summary>
	/// LINQ to SQL context over the reminders database; its tables are read from and inserted into
	/// by the polling service.
	/// </summary>
	public class RemindersDB : System.Data.Linq.DataContext {
		
		/// <summary>
		/// Shared by every instance so the attribute mapping is built once rather than per context.
		/// </summary>
		private static System.Data.Linq.Mapping.MappingSource mappingSource =
            new AttributeMappingSource();
		
		/// <summary>
		/// Receives the value read from the registry at service start.
		/// </summary>
		public RemindersDB(string connection) : 
				base(connection, mappingSource) {
		}
		
		public RemindersDB(System.Data.IDbConnection connection) : 
				base(connection, mappingSource) {
		}
		
		public RemindersDB(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource) {
		}
		
		public RemindersDB(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource) {
		}
		
		public System.Data.Linq.Table<AppointmentReminders> AppointmentReminders {
			get {
				return this.GetTable<AppointmentReminders>();
			}
		}
		
		public System.Data.Linq.Table<Appointments> Appointments {
			get {
				return this.GetTable<Appointments>();
			}
		}
		
		public System.Data.Linq.Table<Historic> Historic {
			get {
				return this.GetTable<Historic>();
			}
		}
		
		public System.Data.Linq.Table<Reminders> Reminders {
			get {
				return this.GetTable<Reminders>();
			}
		}
		
		public System.Data.Linq.Table<Settings> Settings {
			get {
				return this.GetTable<Settings>();
			}
		}
		
		public System.Data.Linq.Table<Templates> Templates {
			get {
				return this.GetTable<Templates>();
			}
		}
	}
}
