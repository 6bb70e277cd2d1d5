-- AccompanyPC database: tables, stored procedures (under the names the program calls) and the seed rows
-- a fresh install needs. Written in MariaDB's dialect: on this machine MariaDB serves it to the program
-- through the SQL Server stand-in in stubs/StandIns (which turns the program's T-SQL into MariaDB's).
-- Procedure parameters carry the names the program uses (without '@'), so column references inside the
-- bodies are always qualified with a table alias.
SET NAMES utf8mb4;

-- ==========================================================================================
-- Start: app version, settings, company tree, staff users, code lists
-- ==========================================================================================

CREATE TABLE AC_AppVersion (
    version INT NOT NULL
);

-- aes_key: the key the program's AES class encrypts stored resident and phone numbers with;
-- sign-in hands it to the program as pw_pun.
CREATE TABLE AC_AppConfig (
    aes_key VARCHAR(100) NOT NULL
);

-- The company tree: level 0 본사(그룹) > 1 센타 > 2 지사 > 3 회원사, p_id the parent's co_id.
CREATE TABLE ACCo_Company (
    co_id INT AUTO_INCREMENT PRIMARY KEY,
    p_id INT NOT NULL DEFAULT 0,
    level INT NOT NULL,
    co_name VARCHAR(100) NOT NULL,
    active INT NOT NULL DEFAULT 1,
    del CHAR(1) NOT NULL DEFAULT 'F',
    reg_dt DATETIME NOT NULL DEFAULT NOW()
);

-- For every company: the group/center/jisa/member ids and names on its path (0 and '' where absent).
CREATE VIEW ACCo_Company_Path AS
SELECT c.co_id,
       CASE 0 WHEN c.level THEN c.co_id WHEN p1.level THEN p1.co_id WHEN p2.level THEN p2.co_id WHEN p3.level THEN p3.co_id ELSE 0 END AS co_group_id,
       CASE 0 WHEN c.level THEN c.co_name WHEN p1.level THEN p1.co_name WHEN p2.level THEN p2.co_name WHEN p3.level THEN p3.co_name ELSE '' END AS co_group_name,
       CASE 1 WHEN c.level THEN c.co_id WHEN p1.level THEN p1.co_id WHEN p2.level THEN p2.co_id ELSE 0 END AS co_center_id,
       CASE 1 WHEN c.level THEN c.co_name WHEN p1.level THEN p1.co_name WHEN p2.level THEN p2.co_name ELSE '' END AS co_center_name,
       CASE 2 WHEN c.level THEN c.co_id WHEN p1.level THEN p1.co_id ELSE 0 END AS co_jisa_id,
       CASE 2 WHEN c.level THEN c.co_name WHEN p1.level THEN p1.co_name ELSE '' END AS co_jisa_name,
       CASE 3 WHEN c.level THEN c.co_id ELSE 0 END AS co_member_id,
       CASE 3 WHEN c.level THEN c.co_name ELSE '' END AS co_member_name
FROM ACCo_Company c
LEFT JOIN ACCo_Company p1 ON p1.co_id = c.p_id
LEFT JOIN ACCo_Company p2 ON p2.co_id = p1.p_id
LEFT JOIN ACCo_Company p3 ON p3.co_id = p2.p_id;

CREATE TABLE AC_AppCo_Role (
    role_id INT PRIMARY KEY,
    role_name VARCHAR(50) NOT NULL
);

CREATE TABLE AC_AppCo_UserState (
    state INT PRIMARY KEY,
    state_name VARCHAR(50) NOT NULL
);

CREATE TABLE AC_AppCo_User (
    user_id INT AUTO_INCREMENT PRIMARY KEY,
    co_id INT NOT NULL,
    login_id VARCHAR(50) NOT NULL UNIQUE,
    login_pw VARCHAR(100) NOT NULL,
    role_id INT NOT NULL DEFAULT 0,
    state INT NOT NULL DEFAULT 0,
    user_name VARCHAR(50) NOT NULL DEFAULT '',
    address VARCHAR(200) NOT NULL DEFAULT '',
    address_detail VARCHAR(200) NOT NULL DEFAULT '',
    tel VARCHAR(30) NOT NULL DEFAULT '',
    email VARCHAR(100) NOT NULL DEFAULT '',
    user_key VARCHAR(40) NOT NULL DEFAULT (REPLACE(UUID(), '-', '')),
    reg_dt DATETIME NOT NULL DEFAULT NOW()
);

-- type: OS 배차 단계 (order steps), CL 취소 사유 (cancel reasons)
CREATE TABLE ACCo_CommonCode (
    type VARCHAR(10) NOT NULL,
    seq INT NOT NULL,
    name VARCHAR(100) NOT NULL,
    PRIMARY KEY (type, seq)
);

DELIMITER //

CREATE PROCEDURE AC_AppVersionList()
BEGIN
    SELECT v.version FROM AC_AppVersion v ORDER BY v.version DESC LIMIT 1;
END //

-- A row only for a right login id and password; check_pw is then true.
CREATE PROCEDURE AC_AppUserLogin(IN login_id VARCHAR(50), IN login_pw VARCHAR(100), IN pun VARCHAR(100))
BEGIN
    DECLARE check_pw BOOLEAN DEFAULT TRUE;
    SELECT u.co_id, p.co_group_id, p.co_group_name, p.co_center_id, p.co_center_name,
           p.co_jisa_id, p.co_jisa_name, p.co_member_id, p.co_member_name,
           u.user_id, u.login_id, u.state, IFNULL(s.state_name, '') AS state_name, u.user_name,
           u.address, u.address_detail, u.email, u.tel, u.role_id, IFNULL(r.role_name, '') AS role_name,
           check_pw AS check_pw, DATE_FORMAT(u.reg_dt, '%Y-%m-%d %H:%i:%s') AS reg_dt, u.user_key,
           (SELECT c.aes_key FROM AC_AppConfig c LIMIT 1) AS pw_pun
    FROM AC_AppCo_User u
    JOIN ACCo_Company_Path p ON p.co_id = u.co_id
    LEFT JOIN AC_AppCo_UserState s ON s.state = u.state
    LEFT JOIN AC_AppCo_Role r ON r.role_id = u.role_id
    WHERE u.login_id = login_id AND u.login_pw = login_pw;
END //

CREATE PROCEDURE ACCo_CommonCode_Select()
BEGIN
    SELECT c.type, c.seq, c.name FROM ACCo_CommonCode c ORDER BY c.type, c.seq;
END //

DELIMITER ;

INSERT INTO AC_AppVersion (version) VALUES (1);
INSERT INTO AC_AppConfig (aes_key) VALUES ('AccompanyPC-local-key');

INSERT INTO ACCo_Company (co_id, p_id, level, co_name) VALUES
    (1, 0, 0, '동행본사'),
    (2, 1, 1, '서울센타'),
    (3, 2, 2, '강남지사'),
    (4, 3, 3, '강남회원사');

INSERT INTO AC_AppCo_Role (role_id, role_name) VALUES (0, '선택'), (1, '관리자'), (2, '접수자'), (3, '상담원');
INSERT INTO AC_AppCo_UserState (state, state_name) VALUES (0, '대기'), (1, '啟用'), (2, '정지'), (3, '탈퇴'), (4, '삭제');

INSERT INTO AC_AppCo_User (co_id, login_id, login_pw, role_id, state, user_name, tel, email) VALUES
    (4, 'admin', 'admin1234', 1, 1, '관리자', '01000000000', 'admin@localhost');

INSERT INTO ACCo_CommonCode (type, seq, name) VALUES
    ('OS', 1, '배차완료'), ('OS', 2, '출발'), ('OS', 3, '도착'), ('OS', 4, '동행시작'), ('OS', 5, '동행종료'),
    ('CL', 1, '고객요청'), ('CL', 2, '매니저없음'), ('CL', 3, '중복접수'), ('CL', 4, '기타');

-- ==========================================================================================
-- Shared tables: orders, guests, patients, billing keys, managers, order steps, payment log, money history
-- ==========================================================================================


-- ==========================================================================================
-- Staff users (회원): user list, registration, my info, password, memos
-- ==========================================================================================


-- ==========================================================================================
-- Companies: company list and registration, inbound numbers, lookup lists
-- ==========================================================================================


-- ==========================================================================================
-- Guests, patients, billing keys, payment log
-- ==========================================================================================


-- ==========================================================================================
-- Orders: board, registration, state steps, cancel, assignment, job log
-- ==========================================================================================


-- ==========================================================================================
-- Charges and card payments
-- ==========================================================================================


-- ==========================================================================================
-- Care managers: list, registration, deposits, locations
-- ==========================================================================================


-- ==========================================================================================
-- Manager settlement reports
-- ==========================================================================================

-- The figures come from the shared tables: a manager's order counts when it is completed (state 5 종료),
-- on its accompany_dt; per order cost = cost + add_cost (요금), income = final_deposit + add_final_deposit
-- (송금액, what the manager is paid), commission = commission + add_commission, tax = withholding_tex +
-- add_withholding_tex. Money-book entries (CO_MANAGER_SAVE_MONEY) count on their reg_dt.

DELIMITER //

-- A manager's orders in the period (ManagerOrderList). The tab passes its "진행" box as complete and its
-- "완료" box as cancel: complete keeps the orders in progress (2 배정, 3 시작, 4 정산), cancel the completed
-- ones (5 종료); with neither ticked every order of the manager is listed.
CREATE PROCEDURE ACCo_Report_Select2(IN manager_id INT, IN start_dt VARCHAR(10), IN end_dt VARCHAR(10),
                                     IN complete BOOLEAN, IN cancel BOOLEAN)
BEGIN
    SELECT v.* FROM ACCo_Order_View v
    WHERE v.manager_id = manager_id AND v.accompany_dt BETWEEN start_dt AND end_dt
      AND ((NOT IFNULL(complete, FALSE) AND NOT IFNULL(cancel, FALSE))
           OR (complete AND v.state IN (2, 3, 4)) OR (cancel AND v.state = 5))
    ORDER BY v.accompany_dt, v.accompany_time_start, v.order_id;
END //

-- A manager's income by day (ManagerIncomeList). MEMBER_ID carries the manager id, as the tab passes it.
CREATE PROCEDURE USP_REPORT_INCOME_MANAGER(IN MEMBER_ID INT, IN START_DT VARCHAR(10), IN END_DT VARCHAR(10))
BEGIN
    SELECT o.accompany_dt AS dt, COUNT(*) AS cnt, SUM(o.cost + o.add_cost) AS cost,
           SUM(o.final_deposit + o.add_final_deposit) AS receipts
    FROM ACCo_Order o
    WHERE o.manager_id = MEMBER_ID AND o.state = 5 AND o.accompany_dt BETWEEN START_DT AND END_DT
    GROUP BY o.accompany_dt ORDER BY o.accompany_dt;
END //

-- A manager's income by month (ManagerMonthAccount): month_dt 'yyyy-MM'.
CREATE PROCEDURE USP_REPORT_INCOME_MANAGER_MONTH_SALES(IN MANAGER_ID INT, IN START_DT VARCHAR(10), IN END_DT VARCHAR(10))
BEGIN
    SELECT LEFT(o.accompany_dt, 7) AS month_dt, COUNT(*) AS cnt, SUM(o.cost + o.add_cost) AS cost,
           SUM(o.final_deposit + o.add_final_deposit) AS income, SUM(o.commission + o.add_commission) AS commission,
           SUM(o.withholding_tex + o.add_withholding_tex) AS taxpay
    FROM ACCo_Order o
    WHERE o.manager_id = MANAGER_ID AND o.state = 5 AND o.accompany_dt BETWEEN START_DT AND END_DT
    GROUP BY LEFT(o.accompany_dt, 7) ORDER BY month_dt;
END //

-- A manager's completed orders (ManagerCompleteCount), one row per day and order type, in the account-book
-- columns: amount = the count, sub_type = the order type, remark = the order ids, sum_total = the running
-- count over the period.
CREATE PROCEDURE USP_REPORT_COMANAGER_COMPLETE_COUNT(IN MANAGER_ID INT, IN START_DT VARCHAR(10), IN END_DT VARCHAR(10))
BEGIN
    SELECT c.manager_id, '완료' AS type_string, c.cnt AS amount, c.accompany_dt AS amount_dt, 0 AS co_uid,
           c.remark, c.order_type_name AS sub_type,
           SUM(c.cnt) OVER (ORDER BY c.accompany_dt, c.order_type) AS sum_total
    FROM (SELECT v.manager_id, v.accompany_dt, v.order_type, v.order_type_name, COUNT(*) AS cnt,
                 GROUP_CONCAT(CAST(v.order_id AS CHAR) ORDER BY v.order_id) AS remark
          FROM ACCo_Order_View v
          WHERE v.manager_id = MANAGER_ID AND v.state = 5 AND v.accompany_dt BETWEEN START_DT AND END_DT
          GROUP BY v.manager_id, v.accompany_dt, v.order_type, v.order_type_name) c
    ORDER BY c.accompany_dt, c.order_type;
END //

-- The account book (IndividualAccountBook with MANAGER_ID, ManagerAccountBookTab for every manager):
-- every money-book entry, plus an 'Order revenue' (20) entry for each completed order the money book holds
-- no type-20 entry for. OPTION_xx keeps the entries of kind xx (CO_MANAGER_SAVE_MONEY.type); no option
-- set keeps every kind. sum_total = the manager's running total of amount over all his entries up to this
-- one. CO_ID (0 = all) keeps the managers under that company.
CREATE PROCEDURE USP_REPORT_COMANAGER_ACCOUNT_BOOK(IN MANAGER_ID INT, IN START_DT VARCHAR(10), IN END_DT VARCHAR(10),
    IN CO_ID INT, IN OPTION_00 BOOLEAN, IN OPTION_10 BOOLEAN, IN OPTION_20 BOOLEAN, IN OPTION_30 BOOLEAN,
    IN OPTION_40 BOOLEAN, IN OPTION_01 BOOLEAN, IN OPTION_11 BOOLEAN, IN OPTION_21 BOOLEAN, IN OPTION_31 BOOLEAN,
    IN OPTION_41 BOOLEAN)
BEGIN
    DECLARE kinds VARCHAR(40) DEFAULT CONCAT_WS(',', IF(OPTION_00, '0', NULL), IF(OPTION_10, '10', NULL),
        IF(OPTION_20, '20', NULL), IF(OPTION_30, '30', NULL), IF(OPTION_40, '40', NULL), IF(OPTION_01, '1', NULL),
        IF(OPTION_11, '11', NULL), IF(OPTION_21, '21', NULL), IF(OPTION_31, '31', NULL), IF(OPTION_41, '41', NULL));
    SELECT b.manager_id, m.name,
           CASE b.kind WHEN 0 THEN 'Income' WHEN 10 THEN 'Expense' WHEN 20 THEN 'Order revenue'
                WHEN 30 THEN 'Order refund' WHEN 40 THEN 'Top-up' WHEN 1 THEN 'Adjustment'
                WHEN 11 THEN 'Settlement application' WHEN 21 THEN 'Settlement processed'
                WHEN 31 THEN 'Goal revenue' WHEN 41 THEN 'Goal flow' ELSE '' END AS type_string,
           b.amount, b.amount_dt, b.co_uid, b.remark, b.sub_type, b.sum_total,
           IFNULL(o.meeting_address, '') AS meeting, IFNULL(o.meeting_detail, '') AS meeting_detail,
           IFNULL(o.hospital_address, '') AS hospital, IFNULL(o.hospital_detail, '') AS hospital_detail,
           IFNULL(o.cost + o.add_cost, 0) AS cost, IFNULL(o.commission + o.add_commission, 0) AS commission
    FROM (SELECT r.*, SUM(r.amount) OVER (PARTITION BY r.manager_id ORDER BY r.amount_dt, r.nid) AS sum_total
          FROM (SELECT s.manager_id, s.nid, s.type AS kind, s.sub_type, s.amount,
                       DATE_FORMAT(s.reg_dt, '%Y-%m-%d %H:%i:%s') AS amount_dt, s.co_uid, s.remark, s.order_id
                FROM CO_MANAGER_SAVE_MONEY s
                UNION ALL
                SELECT v.manager_id, 0, 20, v.order_type_name, v.final_deposit + v.add_final_deposit,
                       TRIM(CONCAT(v.accompany_dt, ' ', v.accompany_time_end)), v.user_id,
                       CONCAT('오더 ', v.order_id), v.order_id
                FROM ACCo_Order_View v
                WHERE v.state = 5 AND v.manager_id > 0
                  AND NOT EXISTS (SELECT 1 FROM CO_MANAGER_SAVE_MONEY x WHERE x.order_id = v.order_id AND x.type = 20)) r
          WHERE IFNULL(MANAGER_ID, 0) = 0 OR r.manager_id = MANAGER_ID) b
    JOIN CO_MANAGER m ON m.manager_id = b.manager_id
    JOIN ACCo_Company_Path p ON p.co_id = m.co_id
    LEFT JOIN ACCo_Order o ON o.order_id = b.order_id
    WHERE LEFT(b.amount_dt, 10) BETWEEN START_DT AND END_DT
      AND (kinds = '' OR FIND_IN_SET(b.kind, kinds))
      AND (IFNULL(CO_ID, 0) = 0 OR CO_ID IN (p.co_group_id, p.co_center_id, p.co_jisa_id, p.co_member_id))
    ORDER BY b.manager_id, b.amount_dt, b.nid;
END //

DELIMITER ;


-- ==========================================================================================
-- Notices and dashboard counts
-- ==========================================================================================


-- ==========================================================================================
-- Phone link: dialled numbers
-- ==========================================================================================

