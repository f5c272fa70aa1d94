-- The rows that example/Default.aspx shows: unit EX, range 10, three steps, DOC-1 approved at step 1.
DELETE FROM AUDITPROCESSSET WHERE account_units = 'EX';
DELETE FROM AUDITITEM WHERE account_units = 'EX';
DELETE FROM AUDITRECORD WHERE account_nuits = 'EX';
DELETE FROM U_RS_BASICINFO WHERE dc_id = 'EX';
INSERT INTO AUDITPROCESSSET (id, account_units, auditrange) VALUES (1, 'EX', 10);
INSERT INTO AUDITITEM (id, audittype, account_units, itemorder, itemname, audititemman, isusing, isshbm) VALUES
  (11, 1, 'EX', 1, '科室审核', 'u1', 1, 0),
  (12, 1, 'EX', 2, '部门审核', 'u2', 1, 0),
  (13, 1, 'EX', 3, '厂长审批', 'u3', 1, 0);
INSERT INTO U_RS_BASICINFO (man_id, name, department_code, dc_id) VALUES
  ('u1', '张三', 'D1', 'EX'), ('u2', '李四', 'D1', 'EX'), ('u3', '王五', 'D0', 'EX');
INSERT INTO AUDITRECORD (id, barcode, itemid, itemorder, auditrange, account_nuits, reviewer, audittime, states) VALUES
  (1, 'DOC-1', 11, 1, 10, 'EX', 'u1', '2026-12-01 09:00:00', 1);
