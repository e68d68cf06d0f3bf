-- The canvases at /pages/{name}, the modules whose controls they show, and what the site search looks in:
-- content pages and products.
USE pal;

-- control: a path under ~/controls/. valueField, displayField, isPicklist: read by the surface forms
-- for modules that serve a pick list. recId 10 is kept for the surface template.
CREATE TABLE pal_oModule (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  module VARCHAR(100) NOT NULL DEFAULT '',
  control VARCHAR(200) NOT NULL DEFAULT '',
  objectName VARCHAR(100) NOT NULL DEFAULT '',
  valueField VARCHAR(100) NOT NULL DEFAULT '',
  displayField VARCHAR(100) NOT NULL DEFAULT '',
  isPicklist TINYINT(1) NOT NULL DEFAULT 0,
  isActive TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE pal_oCanvas (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(100) NOT NULL DEFAULT '',
  moduleId INT NOT NULL DEFAULT 0,
  isActive TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE pal_oContent (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  title VARCHAR(200) NOT NULL DEFAULT '',
  contentHTML TEXT NOT NULL,
  link VARCHAR(200) NOT NULL DEFAULT '',
  sequence INT NOT NULL DEFAULT 0,
  isActive TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE pal_oProduct (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(200) NOT NULL DEFAULT '',
  description TEXT NOT NULL,
  sequence INT NOT NULL DEFAULT 0,
  isActive TINYINT(1) NOT NULL DEFAULT 1
);

INSERT INTO pal_oModule (module, control, objectName) VALUES ('Search', 'module/search.ascx', 'search');
INSERT INTO pal_oCanvas (name, moduleId) SELECT 'search', recId FROM pal_oModule WHERE objectName = 'search';

INSERT INTO pal_oContent (title, contentHTML, link, sequence, isActive) VALUES
  ('Welcome', '<p>Our practice looks after the whole family, from the first consultation to follow-up care.</p>', '/home', 1, 1),
  ('Consultations', '<p>Book a consultation; bring your medical aid card and your ID.</p>', '/home', 2, 1),
  ('Medical aid claims', '<p>We claim from your medical aid directly when your member number is on file.</p>', '/home', 3, 1),
  ('Old price list', '<p>Consultation fees of last year, kept for reference.</p>', '/home', 4, 0);

INSERT INTO pal_oProduct (name, description, sequence, isActive) VALUES
  ('Blood pressure monitor', 'Upper-arm monitor for home checks between consultations.', 1, 1),
  ('First aid kit', 'Plasters, bandages and antiseptic for the home and the car.', 2, 1),
  ('Consultation voucher', 'A gift voucher for one consultation at the practice.', 3, 1),
  ('Thermometer', 'Digital thermometer; no longer stocked.', 4, 0);
