-- The web console's database (MariaDB, started with lower_case_table_names=1).

DELIMITER //
CREATE FUNCTION GETDATE() RETURNS DATETIME NOT DETERMINISTIC RETURN NOW() //
DELIMITER ;

-- Web users, their roles and the permissions of each role (names of LS.Enums.Permission).
CREATE TABLE tsysWebRoles (RoleID INT AUTO_INCREMENT PRIMARY KEY, Rolename VARCHAR(100) NOT NULL);
CREATE TABLE tsysWebRolePermissions (RoleID INT NOT NULL, Permission VARCHAR(100) NOT NULL, PRIMARY KEY (RoleID, Permission));
CREATE TABLE tblWebUsers (WebUserID INT AUTO_INCREMENT PRIMARY KEY, Username VARCHAR(255) NOT NULL UNIQUE, RoleID INT NULL,
  DateFormatTime VARCHAR(50) NOT NULL DEFAULT 'dd/MM/yyyy HH:mm');
CREATE TABLE htblagents (agentid INT AUTO_INCREMENT PRIMARY KEY, Username VARCHAR(255) NOT NULL, Active TINYINT(1) NOT NULL DEFAULT 1);
INSERT INTO tsysWebRoles (RoleID, Rolename) VALUES (1, 'Administrator');
INSERT INTO tsysWebRolePermissions (RoleID, Permission) VALUES (1, 'Use___Dashboard'), (1, 'Login'), (1, 'Asset_Details_List_View'),
  (1, 'Configuration'), (1, 'BasicActions'), (1, 'AdvancedActions');

-- Dashboard widget settings, one row per widget instance.
CREATE TABLE tblWidgetStates (Instance VARCHAR(100) PRIMARY KEY, State LONGTEXT NOT NULL);

-- Assets.
CREATE TABLE tsysAssetTypes (AssetType INT PRIMARY KEY, AssetTypename VARCHAR(100) NOT NULL,
  AssetTypeIcon10 VARCHAR(100) NOT NULL DEFAULT 'unknown.png', AssetTypeIcon16 VARCHAR(100) NOT NULL DEFAULT 'unknown.png');
INSERT INTO tsysAssetTypes VALUES (-1, 'Windows', 'windows.png', 'windows16.png'), (1, 'Linux', 'linux.png', 'linux16.png'),
  (2, 'Printer', 'printer.png', 'printer16.png'), (3, 'Switch', 'switch.png', 'switch16.png');
CREATE TABLE tblAssets (AssetID INT AUTO_INCREMENT PRIMARY KEY, AssetName VARCHAR(255) NOT NULL, Domain VARCHAR(255) NOT NULL DEFAULT '',
  Username VARCHAR(255) NOT NULL DEFAULT '', Userdomain VARCHAR(255) NOT NULL DEFAULT '', IPAddress VARCHAR(50) NOT NULL DEFAULT '',
  FQDN VARCHAR(255) NOT NULL DEFAULT '', Scanserver VARCHAR(255) NOT NULL DEFAULT '', Mac VARCHAR(50) NOT NULL DEFAULT '',
  Assettype INT NOT NULL DEFAULT -1, Firstseen DATETIME NULL, Lastseen DATETIME NULL);
CREATE TABLE tblAssetCustom (AssetID INT PRIMARY KEY, Serialnumber VARCHAR(255) NOT NULL DEFAULT '', DNSName VARCHAR(255) NOT NULL DEFAULT '',
  Picture LONGBLOB NULL);
CREATE TABLE tblSoftwareUni (SoftID INT AUTO_INCREMENT PRIMARY KEY, softwareName VARCHAR(255) NOT NULL, SoftwarePublisher VARCHAR(255) NOT NULL DEFAULT '');
CREATE TABLE tblSoftware (SoftwareID INT AUTO_INCREMENT PRIMARY KEY, AssetID INT NOT NULL, softID INT NOT NULL);

DELIMITER //
-- The assets seen last, newest first.
CREATE PROCEDURE Web50LastSeenAssets()
BEGIN
  SELECT a.AssetID, a.AssetName, a.Assettype AS assettype, t.AssetTypeIcon10, t.AssetTypeIcon10 AS compimage, a.Lastseen AS lasttime
  FROM tblAssets a INNER JOIN tsysAssetTypes t ON t.AssetType = a.Assettype
  WHERE a.Lastseen IS NOT NULL ORDER BY a.Lastseen DESC LIMIT 20;
END //
-- Each software publisher with its number of installations, most first.
CREATE PROCEDURE web50publisheroverview()
BEGIN
  SELECT u.SoftwarePublisher AS Softwarepublisher, COUNT(*) AS Total
  FROM tblSoftware s INNER JOIN tblSoftwareUni u ON u.SoftID = s.softID
  GROUP BY u.SoftwarePublisher ORDER BY Total DESC, u.SoftwarePublisher;
END //
DELIMITER ;

-- Asset and user actions, and the directory's users.
CREATE TABLE tsysactions (ActionID INT AUTO_INCREMENT PRIMARY KEY, Actionname VARCHAR(255) NOT NULL DEFAULT '', Action TEXT NOT NULL,
  Advanced TINYINT(1) NOT NULL DEFAULT 0, enabled TINYINT(1) NOT NULL DEFAULT 1);
CREATE TABLE tsysuseractions (ActionID INT AUTO_INCREMENT PRIMARY KEY, Actionname VARCHAR(255) NOT NULL DEFAULT '', Action TEXT NOT NULL,
  Advanced TINYINT(1) NOT NULL DEFAULT 0, enabled TINYINT(1) NOT NULL DEFAULT 1);
CREATE TABLE tblADusers (Userdomain VARCHAR(255) NOT NULL, Username VARCHAR(255) NOT NULL, UserPrincipalName VARCHAR(255) NOT NULL DEFAULT '',
  Name VARCHAR(255) NOT NULL DEFAULT '', Displayname VARCHAR(255) NOT NULL DEFAULT '', Telephone VARCHAR(100) NOT NULL DEFAULT '',
  Fax VARCHAR(100) NOT NULL DEFAULT '', Mobile VARCHAR(100) NOT NULL DEFAULT '', Email VARCHAR(255) NOT NULL DEFAULT '',
  OU VARCHAR(500) NOT NULL DEFAULT '', Thumbnailphoto LONGBLOB NULL, PRIMARY KEY (Userdomain, Username));

-- Helpdesk files, attachments and the knowledge base.
CREATE TABLE htblfiles (fileid INT AUTO_INCREMENT PRIMARY KEY, uid VARCHAR(50) NOT NULL, bithash VARCHAR(64) NOT NULL, uploaded DATETIME NOT NULL);
CREATE TABLE htblattachements (attachementid INT AUTO_INCREMENT PRIMARY KEY, noteid INT NOT NULL, fileid INT NOT NULL,
  contentid VARCHAR(500) NULL, mediatype VARCHAR(255) NULL, filename VARCHAR(256) NULL);
CREATE TABLE htblfooterattachements (attachementid INT AUTO_INCREMENT PRIMARY KEY, userid INT NULL, fileid INT NOT NULL,
  contentid VARCHAR(500) NULL, mediatype VARCHAR(255) NULL, filename VARCHAR(256) NULL);
CREATE TABLE htblemailtemplatesattachements (attachementid INT AUTO_INCREMENT PRIMARY KEY, templateid INT NOT NULL, fileid INT NOT NULL,
  contentid VARCHAR(500) NULL, mediatype VARCHAR(255) NULL, filename VARCHAR(256) NULL);
CREATE TABLE htblknowledgebase (kbid INT AUTO_INCREMENT PRIMARY KEY, title VARCHAR(255) NOT NULL DEFAULT '', message LONGTEXT NOT NULL);
CREATE TABLE htblknowledgebaseLang (kbid INT NOT NULL, language VARCHAR(20) NOT NULL, message LONGTEXT NOT NULL, PRIMARY KEY (kbid, language));
CREATE TABLE htblknowledgebaseattachments (attachmentid INT AUTO_INCREMENT PRIMARY KEY, kbid INT NOT NULL, fileid INT NOT NULL,
  contentid VARCHAR(500) NULL, mediatype VARCHAR(255) NULL, filename VARCHAR(256) NULL);

-- Scanning servers, their queue, and the targets excluded from scanning (one row per target and server).
CREATE TABLE tsysScanServers (Servername VARCHAR(255) PRIMARY KEY, Lastreport DATETIME NULL);
CREATE TABLE tsysScanQueue (QueueID INT AUTO_INCREMENT PRIMARY KEY, Target VARCHAR(255) NOT NULL, Servername VARCHAR(255) NOT NULL, Queued DATETIME NOT NULL);
CREATE TABLE tsysIPExclude (IPaddress VARCHAR(100) NOT NULL, Servername VARCHAR(255) NOT NULL, Comment VARCHAR(500) NOT NULL DEFAULT '');
CREATE TABLE TsysDonotscan (AssetName VARCHAR(255) NOT NULL, Servername VARCHAR(255) NOT NULL, Comment VARCHAR(500) NOT NULL DEFAULT '');
CREATE TABLE tsysDomainExclude (DomainName VARCHAR(255) NOT NULL, Servername VARCHAR(255) NOT NULL, Comment VARCHAR(500) NOT NULL DEFAULT '');
CREATE TABLE tsysAssetTypeExclude (AssetType INT NOT NULL, Servername VARCHAR(255) NOT NULL, Comment VARCHAR(500) NOT NULL DEFAULT '');
CREATE TABLE tsysEventIgnore (IgnoreID INT AUTO_INCREMENT PRIMARY KEY, Sourcename VARCHAR(255) NOT NULL, Eventcode INT NOT NULL,
  Comment VARCHAR(500) NOT NULL DEFAULT '');

-- Scanning credentials and the targets they are mapped to, in the order they are tried.
CREATE TABLE tsysCredentials (CredID INT AUTO_INCREMENT PRIMARY KEY, CredName VARCHAR(255) NOT NULL, CredType VARCHAR(100) NOT NULL DEFAULT '');
CREATE TABLE tsysCredentialTargets (TargetID INT AUTO_INCREMENT PRIMARY KEY, TargetType VARCHAR(100) NOT NULL, TargetName VARCHAR(255) NOT NULL);
CREATE TABLE tsysCredentialMappings (TargetID INT NOT NULL, CredID INT NOT NULL, OrderNr INT NOT NULL, PRIMARY KEY (TargetID, CredID));

-- Helpdesk tickets, their states and SLAs (times in minutes), and the working days of the zones (day 1 is Monday).
CREATE TABLE htblticketstates (ticketstateid INT AUTO_INCREMENT PRIMARY KEY, statename VARCHAR(100) NOT NULL, closed TINYINT(1) NOT NULL DEFAULT 0);
INSERT INTO htblticketstates VALUES (1, 'Open', 0), (2, 'Closed', 1);
CREATE TABLE htblsla (slaid INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(255) NOT NULL, initialresponse INT NOT NULL, resolution INT NOT NULL);
CREATE TABLE htblticket (ticketid INT AUTO_INCREMENT PRIMARY KEY, subject VARCHAR(500) NOT NULL, ticketstateid INT NOT NULL, slaid INT NULL,
  date DATETIME NOT NULL, firstresponse DATETIME NULL);
CREATE TABLE htblzoneworkdays (zoneid INT NOT NULL, day TINYINT NOT NULL, workday TINYINT(1) NOT NULL DEFAULT 1,
  starttime VARCHAR(5) NOT NULL DEFAULT '08:00', endtime VARCHAR(5) NOT NULL DEFAULT '17:00', PRIMARY KEY (zoneid, day));

-- Chartable reports of the time chart: a procedure taking startdate and enddate, returning rows of
-- label date, series and value.
CREATE TABLE tsysChartReports (ReportID INT AUTO_INCREMENT PRIMARY KEY, Title VARCHAR(255) NOT NULL, ProcedureName VARCHAR(128) NOT NULL);
INSERT INTO tsysChartReports (Title, ProcedureName) VALUES ('Assets first seen per day by asset type', 'web50chartassetsfirstseen');
DELIMITER //
CREATE PROCEDURE web50chartassetsfirstseen(IN startdate DATETIME, IN enddate DATETIME)
BEGIN
  SELECT DATE(a.Firstseen) AS Date, t.AssetTypename AS Series, COUNT(*) AS Value
  FROM tblAssets a INNER JOIN tsysAssetTypes t ON t.AssetType = a.Assettype
  WHERE a.Firstseen >= DATE(startdate) AND a.Firstseen < DATE(enddate) + INTERVAL 1 DAY
  GROUP BY DATE(a.Firstseen), t.AssetTypename ORDER BY Date;
END //
DELIMITER ;
