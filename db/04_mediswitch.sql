-- The medical schemes and the canvas of the medical-aid member check (controls/module/mediswitchMSV.ascx).
-- msDestinationCode is the scheme's code at the medical-aid switch; only schemes with msMSVAllowed are offered.
USE pal;

CREATE TABLE pal_oMedicalAdministrator (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  medSchemeName VARCHAR(200) NOT NULL DEFAULT '',
  msDestinationCode VARCHAR(20) NOT NULL DEFAULT '',
  msMSVAllowed TINYINT(1) NOT NULL DEFAULT 0,
  isActive TINYINT(1) NOT NULL DEFAULT 1
);

INSERT INTO pal_oMedicalAdministrator (medSchemeName, msDestinationCode, msMSVAllowed) VALUES
  ('Harbour Health', 'HARB01', 1),
  ('Coastal Medical Scheme', 'COAST1', 1),
  ('Ridge Mutual', 'RIDGE1', 1),
  ('Valley Benefit Fund', 'VALL01', 0);

INSERT INTO pal_oModule (module, control, objectName) VALUES ('MediSwitch', 'module/mediswitchMSV.ascx', 'mediswitchMSV');
INSERT INTO pal_oCanvas (name, moduleId) SELECT 'mediswitch', recId FROM pal_oModule WHERE objectName = 'mediswitchMSV';
