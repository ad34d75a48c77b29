/*
 * Maps six database tables to entity classes with LINQ to SQL attributes; the RemindersDB context
 * exposes each as a Table property that the reminder service queries, joins and inserts into.
 */
namespace Cybeno.SMS.Service {
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	
	
	public class RemindersDB : System.Data.Linq.DataContext {
		
		/// <summary>
		/// Shared by the constructors that take no mapping source.
		/// </summary>
		private static System.Data.Linq.Mapping.MappingSource mappingSource =
            new AttributeMappingSource();
		
		/// <summary>
		/// Takes a connection string or database file path; the service passes the registry value
		/// here.
		/// </summary>
		public RemindersDB(string connection) : 
				base(connection, mappingSource) {
		}
		
		/// <summary>
		/// Lets a new context reuse an existing connection, as the service does after an error.
		/// </summary>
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
	
	[Table(Name="AppointmentReminders")]
	public partial class AppointmentReminders {
		/// <summary>
		/// No column here is marked as primary key; the service only reads this link table in
		/// joins.
		/// </summary>
		[Column(Name="AppointmentID")]
		public int AppointmentID { get; set; }
		
		[Column(Name="ReminderID")]
		public int ReminderID { get; set; }
	}
	
	[Table(Name="Appointments")]
	public partial class Appointments {
		[Column(Name="AppointmentID", IsPrimaryKey=true)]
		public int AppointmentID { get; set; }
		
		[Column(Name="To")]
		public string To { get; set; }
		
		/// <summary>
		/// Null makes the service skip the appointment; 0 selects CustomMessage instead of a
		/// template.
		/// </summary>
		[Column(Name="TemplateID")]
		public System.Nullable<int> TemplateID { get; set; }
		
		[Column(Name="CustomMessage")]
		public string CustomMessage { get; set; }
		
		[Column(Name="Occurs")]
		public System.DateTime Occurs { get; set; }
	}
	
	[Table(Name="Historic")]
	public partial class Historic {
		[Column(Name="AppointmentID", IsPrimaryKey=true)]
		public int AppointmentID { get; set; }
		
		[Column(Name="ReminderID", IsPrimaryKey=true)]
		public int ReminderID { get; set; }
		
		/// <summary>
		/// Date joins the two IDs in the key, so repeated attempts for one reminder are separate
		/// rows.
		/// </summary>
		[Column(Name="Date", IsPrimaryKey=true)]
		public System.DateTime Date { get; set; }
		
		[Column(Name="SentTo")]
		public string SentTo { get; set; }
		
		[Column(Name="Message")]
		public string Message { get; set; }
		
		/// <summary>
		/// Only a true value stops further sends of that reminder.
		/// </summary>
		[Column(Name="SentOK")]
		public bool SentOK { get; set; }
	}
	
	[Table(Name="Reminders")]
	public partial class Reminders {
		[Column(Name="ReminderID", IsPrimaryKey=true)]
		public int ReminderID { get; set; }
		
		/// <summary>
		/// Days, Hours and Minutes form the lead time subtracted from an appointment's Occurs.
		/// </summary>
		[Column(Name="Days")]
		public int Days { get; set; }
		
		[Column(Name="Hours")]
		public int Hours { get; set; }
		
		[Column(Name="Minutes")]
		public int Minutes { get; set; }
	}
	
	[Table(Name="Settings")]
	public partial class Settings {
		/// <summary>
		/// As the key, at most one row per name exists.
		/// </summary>
		[Column(Name="Key", IsPrimaryKey=true)]
		public string Key { get; set; }
		
		[Column(Name="Value")]
		public string Value { get; set; }
	}
	
	[Table(Name="Templates")]
	public partial class Templates {
		[Column(Name="TemplateID", IsPrimaryKey=true)]
		public int TemplateID { get; set; }
		
		/// <summary>
		/// May contain the $DIA$ and $HORA$ tokens the service replaces.
		/// </summary>
		[Column(Name="Text")]
		public string Text { get; set; }
	}
}
