USE Samples
GO
IF EXISTS(SELECT * FROM sysobjects WHERE name = N'ExampleNotes' AND xtype='U')
DROP TABLE ExampleNotes
GO
CREATE TABLE ExampleNotes (Id int NOT NULL, Note varchar(60))
GO
INSERT INTO ExampleNotes VALUES (1, N'written by ExecuteSQLScriptFile')
INSERT INTO ExampleNotes VALUES (2, N'in the database its USE named')
GO
