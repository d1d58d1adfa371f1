-- The database of MiteniaServer: the tables that the DAOs read and write, and the stored
-- procedures that they call. T-SQL for Microsoft SQL Server; batches end at GO lines.

CREATE TABLE dbo.nutAgentOnline (
	ao_UniId int IDENTITY(1,1) PRIMARY KEY,
	ao_center_UniId int NULL,
	ao_ControlPassword varbinary(50) NULL,
	ao_PasswordExpiry datetime NULL,
	ao_LastPing datetime NULL,
	ao_State nvarchar(10) NULL
)
GO

CREATE TABLE dbo.nutAgentCommandQueue (
	acq_UniId int IDENTITY(1,1) PRIMARY KEY,
	acq_CommandId int NULL,
	acq_Destination nvarchar(4000) NULL,
	acq_Parameter nvarchar(4000) NULL
)
GO

CREATE TABLE dbo.nutConfig (
	config_UniId int IDENTITY(1,1) PRIMARY KEY,
	config_Lock bit NULL,
	config_UpdateURLPrefix nvarchar(200) NULL,
	config_UpdateDirectory nvarchar(200) NULL
)
GO

CREATE TABLE dbo.tLogEntry (
	logentry_UniId int IDENTITY(1,1) PRIMARY KEY,
	logentry_Date datetime NOT NULL DEFAULT GETDATE(),
	logentry_logentrytype_UniId int NULL,
	logentry_Message ntext NULL,
	logentry_Source nvarchar(4000) NULL,
	logentry_SessionId nvarchar(4000) NULL,
	logentry_Priority smallint NULL,
	logentry_IpAddress nvarchar(4000) NULL,
	logentry_center_UniId int NULL,
	logentry_clienttype_UniId int NULL
)
GO

CREATE TABLE dbo.tLogEntryType (
	logentrytype_UniId int IDENTITY(1,1) PRIMARY KEY,
	logentrytype_Description nvarchar(4000) NULL
)
GO

CREATE PROCEDURE dbo.nutAgentOnlineSP_Select
AS
SELECT * FROM dbo.nutAgentOnline
GO

CREATE PROCEDURE dbo.nutAgentOnlineSP_Insert @ao_center_UniId int, @ao_ControlPassword varbinary(50), @ao_PasswordExpiry datetime, @ao_LastPing datetime, @ao_State nvarchar(10)
AS
INSERT INTO dbo.nutAgentOnline (ao_center_UniId, ao_ControlPassword, ao_PasswordExpiry, ao_LastPing, ao_State)
VALUES (@ao_center_UniId, @ao_ControlPassword, @ao_PasswordExpiry, @ao_LastPing, @ao_State)
GO

CREATE PROCEDURE dbo.nutAgentOnlineSP_Update @ao_center_UniId int, @ao_ControlPassword varbinary(50), @ao_PasswordExpiry datetime, @ao_LastPing datetime, @ao_State nvarchar(10), @Original_ao_UniId int, @ao_UniId int
AS
UPDATE dbo.nutAgentOnline SET ao_center_UniId = @ao_center_UniId, ao_ControlPassword = @ao_ControlPassword, ao_PasswordExpiry = @ao_PasswordExpiry, ao_LastPing = @ao_LastPing, ao_State = @ao_State
WHERE ao_UniId = @Original_ao_UniId
GO

CREATE PROCEDURE dbo.nutAgentOnlineSP_Delete @Original_ao_UniId int
AS
DELETE FROM dbo.nutAgentOnline WHERE ao_UniId = @Original_ao_UniId
GO

CREATE PROCEDURE dbo.nutAgentCommandQueueSP_Select
AS
SELECT * FROM dbo.nutAgentCommandQueue
GO

CREATE PROCEDURE dbo.nutAgentCommandQueueSP_Insert @acq_CommandId int, @acq_Destination nvarchar(4000), @acq_Parameter nvarchar(4000)
AS
INSERT INTO dbo.nutAgentCommandQueue (acq_CommandId, acq_Destination, acq_Parameter)
VALUES (@acq_CommandId, @acq_Destination, @acq_Parameter)
GO

CREATE PROCEDURE dbo.nutAgentCommandQueueSP_Update @acq_CommandId int, @acq_Destination nvarchar(4000), @acq_Parameter nvarchar(4000), @Original_acq_UniId int, @acq_UniId int
AS
UPDATE dbo.nutAgentCommandQueue SET acq_CommandId = @acq_CommandId, acq_Destination = @acq_Destination, acq_Parameter = @acq_Parameter
WHERE acq_UniId = @Original_acq_UniId
GO

CREATE PROCEDURE dbo.nutAgentCommandQueueSP_Delete @Original_acq_UniId int
AS
DELETE FROM dbo.nutAgentCommandQueue WHERE acq_UniId = @Original_acq_UniId
GO

CREATE PROCEDURE dbo.nutConfigSP_Select
AS
SELECT * FROM dbo.nutConfig
GO

CREATE PROCEDURE dbo.nutConfigSP_Insert @config_Lock bit, @config_UpdateURLPrefix nvarchar(200), @config_UpdateDirectory nvarchar(200)
AS
INSERT INTO dbo.nutConfig (config_Lock, config_UpdateURLPrefix, config_UpdateDirectory)
VALUES (@config_Lock, @config_UpdateURLPrefix, @config_UpdateDirectory)
GO

CREATE PROCEDURE dbo.nutConfigSP_Update @config_Lock bit, @config_UpdateURLPrefix nvarchar(200), @config_UpdateDirectory nvarchar(200), @Original_config_UniId int, @config_UniId int
AS
UPDATE dbo.nutConfig SET config_Lock = @config_Lock, config_UpdateURLPrefix = @config_UpdateURLPrefix, config_UpdateDirectory = @config_UpdateDirectory
WHERE config_UniId = @Original_config_UniId
GO

CREATE PROCEDURE dbo.nutConfigSP_Delete @Original_config_UniId int
AS
DELETE FROM dbo.nutConfig WHERE config_UniId = @Original_config_UniId
GO

CREATE PROCEDURE dbo.tLogEntrySP_Select
AS
SELECT * FROM dbo.tLogEntry
GO

CREATE PROCEDURE dbo.tLogEntrySP_Insert @logentry_logentrytype_UniId int, @logentry_Message ntext, @logentry_Source nvarchar(4000), @logentry_SessionId nvarchar(4000), @logentry_Priority smallint, @logentry_IpAddress nvarchar(4000), @logentry_center_UniId int, @logentry_clienttype_UniId int
AS
INSERT INTO dbo.tLogEntry (logentry_logentrytype_UniId, logentry_Message, logentry_Source, logentry_SessionId, logentry_Priority, logentry_IpAddress, logentry_center_UniId, logentry_clienttype_UniId)
VALUES (@logentry_logentrytype_UniId, @logentry_Message, @logentry_Source, @logentry_SessionId, @logentry_Priority, @logentry_IpAddress, @logentry_center_UniId, @logentry_clienttype_UniId)
GO

CREATE PROCEDURE dbo.tLogEntrySP_Update @logentry_Date datetime, @logentry_logentrytype_UniId int, @logentry_Message ntext, @logentry_Source nvarchar(4000), @logentry_SessionId nvarchar(4000), @logentry_Priority smallint, @logentry_IpAddress nvarchar(4000), @logentry_center_UniId int, @logentry_clienttype_UniId int, @Original_logentry_UniId int, @logentry_UniId int
AS
UPDATE dbo.tLogEntry SET logentry_Date = @logentry_Date, logentry_logentrytype_UniId = @logentry_logentrytype_UniId, logentry_Message = @logentry_Message, logentry_Source = @logentry_Source, logentry_SessionId = @logentry_SessionId, logentry_Priority = @logentry_Priority, logentry_IpAddress = @logentry_IpAddress, logentry_center_UniId = @logentry_center_UniId, logentry_clienttype_UniId = @logentry_clienttype_UniId
WHERE logentry_UniId = @Original_logentry_UniId
GO

CREATE PROCEDURE dbo.tLogEntrySP_Delete @Original_logentry_UniId int
AS
DELETE FROM dbo.tLogEntry WHERE logentry_UniId = @Original_logentry_UniId
GO

CREATE PROCEDURE dbo.tLogEntryTypeSP_Select
AS
SELECT * FROM dbo.tLogEntryType
GO

CREATE PROCEDURE dbo.tLogEntryTypeSP_Insert @logentrytype_Description nvarchar(4000)
AS
INSERT INTO dbo.tLogEntryType (logentrytype_Description)
VALUES (@logentrytype_Description)
GO

CREATE PROCEDURE dbo.tLogEntryTypeSP_Update @logentrytype_Description nvarchar(4000), @Original_logentrytype_UniId int, @logentrytype_UniId int
AS
UPDATE dbo.tLogEntryType SET logentrytype_Description = @logentrytype_Description
WHERE logentrytype_UniId = @Original_logentrytype_UniId
GO

CREATE PROCEDURE dbo.tLogEntryTypeSP_Delete @Original_logentrytype_UniId int
AS
DELETE FROM dbo.tLogEntryType WHERE logentrytype_UniId = @Original_logentrytype_UniId
GO
