CREATE TABLE Appointments (AppointmentID int NOT NULL PRIMARY KEY, [To] nvarchar(255), TemplateID int, CustomMessage nvarchar(1000), Occurs datetime NOT NULL);
CREATE TABLE AppointmentReminders (AppointmentID int NOT NULL, ReminderID int NOT NULL);
CREATE TABLE Reminders (ReminderID int NOT NULL PRIMARY KEY, Days int NOT NULL, Hours int NOT NULL, Minutes int NOT NULL);
CREATE TABLE Historic (AppointmentID int NOT NULL, ReminderID int NOT NULL, [Date] datetime NOT NULL, SentTo nvarchar(255), Message nvarchar(1000), SentOK bit NOT NULL, PRIMARY KEY (AppointmentID, ReminderID, [Date]));
CREATE TABLE Settings ([Key] nvarchar(100) NOT NULL PRIMARY KEY, Value nvarchar(255));
CREATE TABLE Templates (TemplateID int NOT NULL PRIMARY KEY, [Text] nvarchar(1000));
