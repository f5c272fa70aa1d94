-- Tables, sequences and functions that the library's SQL names, for MariaDB in Oracle mode.
-- Loaded by db/start.sh; it can be loaded again over itself.
SET sql_mode = ORACLE;

-- 审核流程: one process per unit and range
CREATE TABLE IF NOT EXISTS AUDITPROCESSSET (
  id INT, account_units VARCHAR(50), auditrange INT);

-- 审核环节: the ordered steps of a process; AUDITITEMMAN and D_AUDITITEMMAN are ids split by ';'
CREATE TABLE IF NOT EXISTS AUDITITEM (
  id INT, audittype INT, account_units VARCHAR(50), itemorder INT, itemname VARCHAR(100),
  audititemman VARCHAR(1000), d_audititemman VARCHAR(1000), isusing INT, isshbm INT,
  flowrole VARCHAR(100));

-- 审核记录: states=1 is an approval (the unit column is spelt account_nuits)
CREATE TABLE IF NOT EXISTS AUDITRECORD (
  id INT, barcode VARCHAR(100), itemid INT, itemorder INT, auditrange INT,
  account_nuits VARCHAR(50), reviewer VARCHAR(50), audittime DATETIME,
  auditopinion VARCHAR(1000), states INT);

-- 审核人: a row with man_id is that applicant's delegated approver (shr) for the flow role;
-- a row with department_code is that department's approver (shr) for the flow role.
CREATE TABLE IF NOT EXISTS AUDITSHR (
  flowrole VARCHAR(100), man_id VARCHAR(50), department_code VARCHAR(50), shr VARCHAR(50));

CREATE TABLE IF NOT EXISTS U_RS_BASICINFO (
  man_id VARCHAR(50), name VARCHAR(100), department_code VARCHAR(50), dc_id VARCHAR(50));

CREATE TABLE IF NOT EXISTS U_RS_DEPARTMENT (
  department_code VARCHAR(50), dept_classno VARCHAR(50));

CREATE TABLE IF NOT EXISTS U_ACCOUNT (
  account_name VARCHAR(50), account_pwd VARCHAR(100), account_fullusername VARCHAR(100),
  account_expirydate DATETIME, account_noexpiry INT, account_units_id VARCHAR(50));

CREATE TABLE IF NOT EXISTS U_ACCOUNT_GROUP (
  account_name VARCHAR(50), account_units VARCHAR(50), group_name VARCHAR(100));

CREATE TABLE IF NOT EXISTS UN_GHZW_VALUE (
  dzzid VARCHAR(50), dnzwid VARCHAR(50), nameid VARCHAR(1000), name VARCHAR(100));

CREATE TABLE IF NOT EXISTS DJGL_DNZW_VALUE (
  dzzid VARCHAR(50), dnzwid VARCHAR(50), nameid VARCHAR(1000), name VARCHAR(100));

CREATE TABLE IF NOT EXISTS FILELIST (
  id INT, pid VARCHAR(100), moduletype INT, fileold VARCHAR(255), filenew VARCHAR(255),
  filepath VARCHAR(255), filesize VARCHAR(50), is_del INT);

CREATE TABLE IF NOT EXISTS T_SYS_ERRORLOG (
  ipaddress VARCHAR(50), czlm VARCHAR(200), ffm VARCHAR(200), log VARCHAR(4000),
  add_user VARCHAR(50), add_time DATETIME);

CREATE TABLE IF NOT EXISTS U_SECOBJS (
  objectname VARCHAR(100), itemname VARCHAR(50), permissions INT);

CREATE TABLE IF NOT EXISTS U_BASEINFO (
  moduletype VARCHAR(50), account_units VARCHAR(50), moduleid VARCHAR(50),
  modulename VARCHAR(100), shr VARCHAR(50));

CREATE TABLE IF NOT EXISTS PUB_LISTDATA (
  listid VARCHAR(100), basicdatacode VARCHAR(100), datavalue VARCHAR(255));

CREATE TABLE IF NOT EXISTS HHW_YGDH (
  man_id VARCHAR(50), tell VARCHAR(50), "use" INT);

CREATE SEQUENCE IF NOT EXISTS matrectransseq START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE IF NOT EXISTS matusetransseq START WITH 1 INCREMENT BY 1;

DELIMITER //

-- 姓名
CREATE OR REPLACE FUNCTION GetUserNameByID(p_id VARCHAR2) RETURN VARCHAR2 AS
  v_name VARCHAR2(100);
BEGIN
  SELECT MIN(name) INTO v_name FROM U_RS_BASICINFO WHERE man_id = p_id;
  RETURN v_name;
END;
//

-- 根据userid查询是否有委托: the approver to whom the applicant's step under the flow role is delegated
CREATE OR REPLACE FUNCTION GetOtherSHRByUserid(p_manid VARCHAR2, p_flowrole VARCHAR2) RETURN VARCHAR2 AS
  v_shr VARCHAR2(50);
BEGIN
  SELECT MIN(shr) INTO v_shr FROM AUDITSHR WHERE man_id = p_manid AND flowrole = p_flowrole;
  RETURN v_shr;
END;
//

-- 获取当前部门领导的上级: the flow role's approvers of the department above the applicant's, each followed by ';'
CREATE OR REPLACE FUNCTION GetSHRByFlow(p_manid VARCHAR2, p_flowrole VARCHAR2) RETURN VARCHAR2 AS
  v_ids VARCHAR2(4000);
BEGIN
  SELECT GROUP_CONCAT(s.shr || ';' ORDER BY s.shr SEPARATOR '') INTO v_ids
    FROM U_RS_BASICINFO b
    JOIN U_RS_DEPARTMENT d ON d.department_code = b.department_code
    JOIN AUDITSHR s ON s.department_code = d.dept_classno
   WHERE b.man_id = p_manid AND s.flowrole = p_flowrole;
  RETURN v_ids;
END;
//

DELIMITER ;
