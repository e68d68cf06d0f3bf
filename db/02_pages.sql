-- The pages of 003_part: who may open the permission pages, and the second data source that Test.aspx imports users from.
USE pal;

-- A row lets users of userType (pNums.UserType) open the page named by its app-relative path.
CREATE TABLE pal_oPermission (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  pagePath VARCHAR(200) NOT NULL DEFAULT '',
  userType INT NOT NULL DEFAULT 0,
  isActive TINYINT(1) NOT NULL DEFAULT 1
);

-- Staff (3) may open the permission pages; no other user type may.
INSERT INTO pal_oPermission (pagePath, userType) VALUES
  ('~/Admin_Campaigns.aspx', 3), ('~/Admin_LoyaltyGroups.aspx', 3), ('~/Admin_LoyaltyStores.aspx', 3),
  ('~/Admin_Media.aspx', 3), ('~/Admin_ProductBrands.aspx', 3), ('~/Admin_ProductCategories.aspx', 3),
  ('~/Admin_Promotions.aspx', 3), ('~/Admin_Surface.aspx', 3), ('~/Admin_SurfaceCode.aspx', 3),
  ('~/Admin_Users.aspx', 3), ('~/Medical_Conditions.aspx', 3), ('~/Medical_ICD10.aspx', 3),
  ('~/Medical_MedAdmins.aspx', 3), ('~/Medical_PracticeExtras.aspx', 3), ('~/Medical_Symptoms.aspx', 3),
  ('~/Medical_Trauma.aspx', 3);

-- The second data source (connection string "access", named by the setting alternateDataSource).
DROP DATABASE IF EXISTS pal_access;
CREATE DATABASE pal_access CHARACTER SET utf8mb4;
GRANT ALL ON pal_access.* TO 'pal'@'127.0.0.1';
GRANT ALL ON pal_access.* TO 'pal'@'localhost';
USE pal_access;

CREATE TABLE pal_oAccessUsers (
  userId INT AUTO_INCREMENT PRIMARY KEY,
  userEmailAddress VARCHAR(200) NOT NULL DEFAULT '',
  userFirstname VARCHAR(100) NOT NULL DEFAULT '',
  userLastname VARCHAR(100) NOT NULL DEFAULT '',
  isActive TINYINT(1) NOT NULL DEFAULT 1,
  isPurged TINYINT(1) NOT NULL DEFAULT 0
);

INSERT INTO pal_oAccessUsers (userEmailAddress, userFirstname, userLastname, isActive, isPurged) VALUES
  ('ada@example.com', 'Ada', 'Active', 1, 0),
  ('ben@example.com', 'Ben', 'Active', 1, 0),
  ('ivy@example.com', 'Ivy', 'Inactive', 0, 0),
  ('pat@example.com', 'Pat', 'Purged', 1, 1);
