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
    reg_dt DATETIME NOT NULL DEFAULT NOW(),
    -- company details (issue "Companies"): contact, charges and times, commission rates, bill keys
    call_group INT NOT NULL DEFAULT 0,
    business_number VARCHAR(20) NOT NULL DEFAULT '',
    ceo VARCHAR(50) NOT NULL DEFAULT '',
    tel VARCHAR(30) NOT NULL DEFAULT '',
    fax VARCHAR(30) NOT NULL DEFAULT '',
    email VARCHAR(100) NOT NULL DEFAULT '',
    address VARCHAR(200) NOT NULL DEFAULT '',
    address_detail VARCHAR(200) NOT NULL DEFAULT '',
    photo_url VARCHAR(300) NOT NULL DEFAULT '',
    call_money INT NOT NULL DEFAULT 0,
    base_charge INT NOT NULL DEFAULT 0,
    base_time INT NOT NULL DEFAULT 0,
    over_charge INT NOT NULL DEFAULT 0,
    over_time INT NOT NULL DEFAULT 0,
    add_charge INT NOT NULL DEFAULT 0,
    add_time INT NOT NULL DEFAULT 0,
    commission INT NOT NULL DEFAULT 0,
    manager_commission_rate FLOAT NOT NULL DEFAULT 0,
    with_holding_tex FLOAT NOT NULL DEFAULT 0,
    bill_encodekey VARCHAR(200) NOT NULL DEFAULT '',
    bill_mid VARCHAR(50) NOT NULL DEFAULT '',
    bill_cancelpwd VARCHAR(50) NOT NULL DEFAULT '',
    user_id INT NOT NULL DEFAULT 0,
    user_name VARCHAR(50) NOT NULL DEFAULT '',
    update_dt DATETIME NOT NULL DEFAULT NOW()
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

-- active codes of a company (the CompanyPage status toggles, in their order)
CREATE TABLE ACCo_Company_Active (
    active INT PRIMARY KEY,
    active_name VARCHAR(50) NOT NULL
);

-- manager (web) members: web_manager_join writes them, CompanyRepo.GetRole reads them
CREATE TABLE ACCo_Member (
    user_id INT AUTO_INCREMENT PRIMARY KEY,
    login_id VARCHAR(50) NOT NULL UNIQUE,
    login_pw VARCHAR(100) NOT NULL,
    state INT NOT NULL DEFAULT 0,
    role INT NOT NULL DEFAULT 1,
    user_name VARCHAR(50) NOT NULL DEFAULT '',
    address VARCHAR(200) NOT NULL DEFAULT '',
    address_detail VARCHAR(200) NOT NULL DEFAULT '',
    tel VARCHAR(30) NOT NULL DEFAULT '',
    email VARCHAR(100) NOT NULL DEFAULT '',
    active INT NOT NULL DEFAULT 1,
    del CHAR(1) NOT NULL DEFAULT 'F',
    reg_dt DATETIME NOT NULL DEFAULT NOW()
);

-- the inbound (DNIS) numbers of the companies: the happy-call inbound items and SQLRepo.DNISNumber
CREATE TABLE ACCo_DNIS_Number (
    nid INT AUTO_INCREMENT PRIMARY KEY,
    co_id INT NOT NULL,
    tel_number VARCHAR(30) NOT NULL UNIQUE,
    reg_dt DATETIME NOT NULL DEFAULT NOW()
);

CREATE TABLE ACCo_Sigungu (
    sido VARCHAR(50) NOT NULL,
    sigungu VARCHAR(50) NOT NULL,
    PRIMARY KEY (sido, sigungu)
);

CREATE TABLE ACCo_Bank (
    code VARCHAR(10) PRIMARY KEY,
    name VARCHAR(50) NOT NULL
);

-- one row per company that is not deleted, in the columns CompanyRepo reads
CREATE VIEW ACCo_Company_List AS
SELECT c.co_id, p.co_group_id AS co_group_cd, p.co_group_name, p.co_center_id AS co_center_cd, p.co_center_name,
       p.co_jisa_id AS co_jisa_cd, p.co_jisa_name, p.co_member_id AS co_member_cd, p.co_member_name,
       c.call_group, c.active, IFNULL(a.active_name, '') AS active_name, c.co_name, c.business_number, c.ceo,
       c.tel, c.fax, c.address, c.address_detail, c.email, c.photo_url, c.call_money, c.base_charge, c.base_time,
       c.over_charge, c.over_time, c.add_charge, c.add_time, c.manager_commission_rate, c.commission,
       c.with_holding_tex, c.bill_encodekey, c.bill_mid, c.bill_cancelpwd,
       DATE_FORMAT(c.reg_dt, '%Y-%m-%d %H:%i:%s') AS reg_dt, DATE_FORMAT(c.update_dt, '%Y-%m-%d %H:%i:%s') AS update_dt,
       c.user_id, c.user_name
FROM ACCo_Company c
JOIN ACCo_Company_Path p ON p.co_id = c.co_id
LEFT JOIN ACCo_Company_Active a ON a.active = c.active
WHERE c.del = 'F';

DELIMITER //

-- 0 (or NULL) puts no limit on a level; find looks in the name and the phone number.
CREATE PROCEDURE web_manager_co_list(IN center_id INT, IN jisa_id INT, IN member_id INT, IN user_id INT,
                                     IN find_type VARCHAR(20), IN find VARCHAR(100))
BEGIN
    SELECT l.* FROM ACCo_Company_List l
    WHERE (IFNULL(center_id, 0) = 0 OR l.co_center_cd = center_id)
      AND (IFNULL(jisa_id, 0) = 0 OR l.co_jisa_cd = jisa_id)
      AND (IFNULL(member_id, 0) = 0 OR l.co_member_cd = member_id)
      AND (IFNULL(user_id, 0) = 0 OR l.user_id = user_id)
      AND (IFNULL(find, '') = '' OR l.co_name LIKE CONCAT('%', find, '%') OR l.tel LIKE CONCAT('%', find, '%'))
    ORDER BY l.co_id;
END //

-- co_id 0: a new company under the deepest of the four given ids; co_id > 0: its details change.
-- First result: result, msg; on success a second one: the saved company.
CREATE PROCEDURE web_manager_co_insert(IN co_id INT, IN co_group_cd INT, IN co_center_cd INT, IN co_jisa_cd INT,
    IN co_member_cd INT, IN call_group INT, IN active INT, IN co_name VARCHAR(100), IN business_number VARCHAR(20),
    IN ceo VARCHAR(50), IN tel VARCHAR(30), IN fax VARCHAR(30), IN email VARCHAR(100), IN address VARCHAR(200),
    IN address_detail VARCHAR(200), IN base_charge INT, IN base_time INT, IN over_charge INT, IN over_time INT,
    IN add_charge INT, IN add_time INT, IN commission INT, IN manager_commission_rate FLOAT,
    IN with_holding_tex FLOAT, IN photo_url VARCHAR(300), IN bill_encodekey VARCHAR(200), IN bill_mid VARCHAR(50),
    IN bill_cancelpwd VARCHAR(50), IN user_id INT, IN user_name VARCHAR(50))
BEGIN
    DECLARE ok BOOLEAN DEFAULT TRUE;
    DECLARE message VARCHAR(100) DEFAULT '저장되었습니다.';
    DECLARE saved_id INT DEFAULT co_id;
    DECLARE parent_id INT DEFAULT 0;
    DECLARE parent_level INT DEFAULT -1;
    IF IFNULL(co_id, 0) > 0 THEN
        IF NOT EXISTS (SELECT 1 FROM ACCo_Company c WHERE c.co_id = co_id AND c.del = 'F') THEN
            SET ok = FALSE, message = '없는 회사입니다.';
        ELSE
            UPDATE ACCo_Company c SET c.call_group = call_group, c.active = active, c.co_name = co_name,
                c.business_number = business_number, c.ceo = ceo, c.tel = tel, c.fax = fax, c.email = email,
                c.address = address, c.address_detail = address_detail, c.base_charge = base_charge,
                c.base_time = base_time, c.over_charge = over_charge, c.over_time = over_time,
                c.add_charge = add_charge, c.add_time = add_time, c.commission = commission,
                c.manager_commission_rate = manager_commission_rate, c.with_holding_tex = with_holding_tex,
                c.photo_url = photo_url, c.bill_encodekey = bill_encodekey, c.bill_mid = bill_mid,
                c.bill_cancelpwd = bill_cancelpwd, c.user_id = user_id, c.user_name = user_name, c.update_dt = NOW()
            WHERE c.co_id = co_id;
        END IF;
    ELSE
        SET parent_id = CASE WHEN co_member_cd > 0 THEN co_member_cd WHEN co_jisa_cd > 0 THEN co_jisa_cd
                             WHEN co_center_cd > 0 THEN co_center_cd ELSE IFNULL(co_group_cd, 0) END;
        SELECT c.level INTO parent_level FROM ACCo_Company c WHERE c.co_id = parent_id AND c.del = 'F';
        IF parent_level >= 3 THEN
            SET ok = FALSE, message = '회원사 아래에는 등록할 수 없습니다.';
        ELSE
            INSERT INTO ACCo_Company (p_id, level, co_name, call_group, active, business_number, ceo, tel, fax, email,
                address, address_detail, base_charge, base_time, over_charge, over_time, add_charge, add_time,
                commission, manager_commission_rate, with_holding_tex, photo_url, bill_encodekey, bill_mid,
                bill_cancelpwd, user_id, user_name)
            VALUES (IF(parent_level < 0, 0, parent_id), parent_level + 1, co_name, call_group, active, business_number,
                ceo, tel, fax, email, address, address_detail, base_charge, base_time, over_charge, over_time,
                add_charge, add_time, commission, manager_commission_rate, with_holding_tex, photo_url,
                bill_encodekey, bill_mid, bill_cancelpwd, user_id, user_name);
            SET saved_id = LAST_INSERT_ID(), message = '등록되었습니다.';
        END IF;
    END IF;
    SELECT ok AS result, message AS msg;
    IF ok THEN
        SELECT l.* FROM ACCo_Company_List l WHERE l.co_id = saved_id;
    END IF;
END //

-- user_id 0: a new member; a login id in use is refused.
CREATE PROCEDURE web_manager_join(IN user_id INT, IN login_id VARCHAR(50), IN login_pw VARCHAR(100), IN state INT,
    IN user_name VARCHAR(50), IN user_address VARCHAR(200), IN user_address_detail VARCHAR(200),
    IN user_tel VARCHAR(30), IN user_email VARCHAR(100))
BEGIN
    DECLARE ok BOOLEAN DEFAULT TRUE;
    DECLARE message VARCHAR(100) DEFAULT '등록되었습니다.';
    IF EXISTS (SELECT 1 FROM ACCo_Member m WHERE m.login_id = login_id AND m.user_id <> IFNULL(user_id, 0)) THEN
        SET ok = FALSE, message = '이미 사용중인 아이디입니다.';
    ELSEIF IFNULL(user_id, 0) > 0 THEN
        UPDATE ACCo_Member m SET m.login_id = login_id, m.login_pw = login_pw, m.state = state, m.user_name = user_name,
            m.address = user_address, m.address_detail = user_address_detail, m.tel = user_tel, m.email = user_email
        WHERE m.user_id = user_id;
        SET message = '수정되었습니다.';
    ELSE
        INSERT INTO ACCo_Member (login_id, login_pw, state, user_name, address, address_detail, tel, email)
        VALUES (login_id, login_pw, state, user_name, user_address, user_address_detail, user_tel, user_email);
    END IF;
    SELECT ok AS result, message AS msg;
END //

CREATE PROCEDURE web_manager_co_inbound_tel_item_list(IN co_id INT)
BEGIN
    SELECT d.nid, DATE_FORMAT(d.reg_dt, '%Y-%m-%d %H:%i:%s') AS reg_dt, d.tel_number AS tel
    FROM ACCo_DNIS_Number d WHERE d.co_id = co_id ORDER BY d.nid;
END //

-- nid 0 adds the number, nid > 0 changes it; a number already in use is refused.
CREATE PROCEDURE web_manager_co_inbound_tel_item_insert(IN nid INT, IN co_id INT, IN tel VARCHAR(30))
BEGIN
    DECLARE ok BOOLEAN DEFAULT TRUE;
    DECLARE saved_nid INT DEFAULT nid;
    IF EXISTS (SELECT 1 FROM ACCo_DNIS_Number d WHERE d.tel_number = tel AND d.nid <> IFNULL(nid, 0)) THEN
        SET ok = FALSE;
        SELECT ok AS sql_result, '이미 등록된 번호입니다.' AS sql_msg;
    ELSE
        IF IFNULL(nid, 0) > 0 THEN
            UPDATE ACCo_DNIS_Number d SET d.tel_number = tel WHERE d.nid = nid AND d.co_id = co_id;
        ELSE
            INSERT INTO ACCo_DNIS_Number (co_id, tel_number) VALUES (co_id, tel);
            SET saved_nid = LAST_INSERT_ID();
        END IF;
        SELECT ok AS sql_result, '저장되었습니다.' AS sql_msg, d.nid,
               DATE_FORMAT(d.reg_dt, '%Y-%m-%d %H:%i:%s') AS reg_dt, d.tel_number AS tel
        FROM ACCo_DNIS_Number d WHERE d.nid = saved_nid;
    END IF;
END //

CREATE PROCEDURE web_manager_co_inbound_tel_item_delete(IN nid INT, IN co_id INT)
BEGIN
    DECLARE ok BOOLEAN DEFAULT FALSE;
    DELETE FROM ACCo_DNIS_Number WHERE ACCo_DNIS_Number.nid = nid AND ACCo_DNIS_Number.co_id = co_id;
    SET ok = ROW_COUNT() > 0;
    SELECT ok AS sql_result, IF(ok, '삭제되었습니다.', '없는 번호입니다.') AS sql_msg;
END //

-- The company tree as one JSON array: group > centerList > jisaList > memberList. Every list starts
-- with an entry of co_id 0 ('전체': no limit at that level).
CREATE PROCEDURE ACCo_Company_Select_home()
BEGIN
    SELECT JSON_MERGE_PRESERVE(
        JSON_ARRAY(JSON_OBJECT('co_id', 0, 'co_name', '전체', 'level', 0, 'centerList', JSON_ARRAY())),
        IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT('co_id', g.co_id, 'co_name', g.co_name, 'level', g.level,
            'centerList', JSON_MERGE_PRESERVE(
                JSON_ARRAY(JSON_OBJECT('co_id', 0, 'co_name', '전체', 'level', 1, 'jisaList', JSON_ARRAY())),
                IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT('co_id', ce.co_id, 'co_name', ce.co_name, 'level', ce.level,
                    'jisaList', JSON_MERGE_PRESERVE(
                        JSON_ARRAY(JSON_OBJECT('co_id', 0, 'co_name', '전체', 'level', 2, 'memberList', JSON_ARRAY())),
                        IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT('co_id', j.co_id, 'co_name', j.co_name, 'level', j.level,
                            'memberList', JSON_MERGE_PRESERVE(
                                JSON_ARRAY(JSON_OBJECT('co_id', 0, 'co_name', '전체', 'level', 3)),
                                IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT('co_id', m.co_id, 'co_name', m.co_name,
                                    'level', m.level) ORDER BY m.co_id)
                                    FROM ACCo_Company m WHERE m.p_id = j.co_id AND m.level = 3 AND m.del = 'F'), JSON_ARRAY()))
                        ) ORDER BY j.co_id)
                        FROM ACCo_Company j WHERE j.p_id = ce.co_id AND j.level = 2 AND j.del = 'F'), JSON_ARRAY()))
                ) ORDER BY ce.co_id)
                FROM ACCo_Company ce WHERE ce.p_id = g.co_id AND ce.level = 1 AND ce.del = 'F'), JSON_ARRAY()))
        ) ORDER BY g.co_id)
        FROM ACCo_Company g WHERE g.level = 0 AND g.del = 'F'), JSON_ARRAY())) AS setting;
END //

-- Centers (level 1); all = 1 takes deleted and inactive ones too.
CREATE PROCEDURE ACCo_Center_Selct_Active(IN `all` INT)
BEGIN
    SELECT c.co_id, c.level, c.p_id, c.co_name FROM ACCo_Company c
    WHERE c.level = 1 AND (IFNULL(`all`, 0) = 1 OR (c.del = 'F' AND c.active = 1))
    ORDER BY c.co_id;
END //

-- The active branches (지사) as one JSON array.
CREATE PROCEDURE ACCo_Company_Select_Branch()
BEGIN
    SELECT IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT('co_id', c.co_id, 'co_name', c.co_name, 'level', c.level,
               'p_id', c.p_id) ORDER BY c.co_id)
           FROM ACCo_Company c WHERE c.level = 2 AND c.active = 1 AND c.del = 'F'), JSON_ARRAY()) AS setting;
END //

-- The call groups (the centers a company's call_group names) as one JSON array.
CREATE PROCEDURE ACCo_Select_CallGroup()
BEGIN
    SELECT IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT('co_id', c.co_id, 'co_name', c.co_name) ORDER BY c.co_id)
           FROM ACCo_Company c WHERE c.level = 1 AND c.del = 'F'), JSON_ARRAY()) AS p_id;
END //

CREATE PROCEDURE ACCo_Branch_Select()
BEGIN
    SELECT c.co_name AS name, c.address FROM ACCo_Company c WHERE c.level = 2 AND c.del = 'F' ORDER BY c.co_id;
END //

CREATE PROCEDURE ACCo_Sido_Sigungu_Select()
BEGIN
    SELECT DISTINCT s.sido FROM ACCo_Sigungu s ORDER BY s.sido;
    SELECT s.sido, s.sigungu FROM ACCo_Sigungu s ORDER BY s.sido, s.sigungu;
END //

CREATE PROCEDURE ACCo_Bank_Select()
BEGIN
    SELECT b.code, b.name FROM ACCo_Bank b ORDER BY b.code;
END //

DELIMITER ;

INSERT INTO ACCo_Company_Active (active, active_name) VALUES
    (0, 'Near'), (1, 'Polymerization'), (2, 'Interim'), (3, 'Out'), (10, 'UA'), (20, 'UB'), (30, 'UC');

UPDATE ACCo_Company c SET c.tel = '0212345678', c.address = '서울특별시 강남구 테헤란로 1' WHERE c.co_id = 3;

INSERT INTO ACCo_Sigungu (sido, sigungu) VALUES
    ('서울특별시', '강남구'), ('서울특별시', '서초구'), ('서울특별시', '종로구'),
    ('경기도', '성남시'), ('경기도', '수원시');

INSERT INTO ACCo_Bank (code, name) VALUES
    ('003', 'IBK기업은행'), ('004', 'KB국민은행'), ('011', 'NH농협은행'), ('020', '우리은행'), ('081', '하나은행'),
    ('088', '신한은행');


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


-- ==========================================================================================
-- Notices and dashboard counts
-- ==========================================================================================


-- ==========================================================================================
-- Phone link: dialled numbers
-- ==========================================================================================

