CREATE TABLE rptdoorpass4V (LogId INT PRIMARY KEY, EventCaption VARCHAR(100), [from] VARCHAR(100), last_name VARCHAR(100), first_name VARCHAR(100), EventDate DATETIME, myphoto VARCHAR(255), CameraID INT, Trn_type TINYINT, isID INT, Reader_ID INT);
CREATE TABLE rptActiveAlarm (ID INT PRIMARY KEY, EventDate DATETIME, EventCaption VARCHAR(100), [from] VARCHAR(100), Acknowledged TINYINT, input_name VARCHAR(100), CameraID INT, mSoc INT, InputID INT);
CREATE TABLE LogicalView (ID INT PRIMARY KEY, pid INT, EntityType TINYINT, EntityID VARCHAR(50));
