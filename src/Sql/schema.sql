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

-- A staff user with the company path, state and role names, as the user list and registration return it.
CREATE VIEW AC_AppCo_User_View AS
SELECT u.co_id, p.co_group_id, p.co_group_name, p.co_center_id, p.co_center_name,
       p.co_jisa_id, p.co_jisa_name, p.co_member_id, p.co_member_name,
       u.user_id, u.login_id, u.state, IFNULL(s.state_name, '') AS state_name, u.user_name,
       u.address, u.address_detail, u.tel, u.email, u.role_id, IFNULL(r.role_name, '') AS role_name,
       DATE_FORMAT(u.reg_dt, '%Y-%m-%d %H:%i:%s') AS reg_dt
FROM AC_AppCo_User u
JOIN ACCo_Company_Path p ON p.co_id = u.co_id
LEFT JOIN AC_AppCo_UserState s ON s.state = u.state
LEFT JOIN AC_AppCo_Role r ON r.role_id = u.role_id;

-- A dated memo of a company; deleting sets is_delete and del_dt.
CREATE TABLE ACCo_Memo (
    id INT AUTO_INCREMENT PRIMARY KEY,
    co_id INT NOT NULL,
    date DATE NOT NULL,
    title VARCHAR(200) NOT NULL,
    contents TEXT NOT NULL,
    user_id INT NOT NULL,
    user_name VARCHAR(50) NOT NULL,
    reg_dt DATETIME NOT NULL DEFAULT NOW(),
    is_delete BOOLEAN NOT NULL DEFAULT FALSE,
    del_dt DATETIME NULL
);

DELIMITER //

-- Roles and states as JSON arrays in code order: the program keeps the list position as the code.
CREATE PROCEDURE ACCo_Select_Users_Role()
BEGIN
    SELECT JSON_ARRAYAGG(JSON_OBJECT('auth', r.role_id, 'name', r.role_name) ORDER BY r.role_id) AS auth
    FROM AC_AppCo_Role r;
END //

CREATE PROCEDURE ACCo_Select_Users_State()
BEGIN
    SELECT JSON_ARRAYAGG(JSON_OBJECT('state', s.state, 'name', s.state_name) ORDER BY s.state) AS state
    FROM AC_AppCo_UserState s;
END //

-- Ids of 0 do not narrow; find is looked for in the phone number when find_type is 전화번호, else in the name.
CREATE PROCEDURE AC_COUserList(IN center_id INT, IN jisa_id INT, IN member_id INT, IN user_id INT,
                               IN find_type VARCHAR(20), IN find VARCHAR(100))
BEGIN
    SELECT v.* FROM AC_AppCo_User_View v
    WHERE (IFNULL(center_id, 0) = 0 OR v.co_center_id = center_id)
      AND (IFNULL(jisa_id, 0) = 0 OR v.co_jisa_id = jisa_id)
      AND (IFNULL(member_id, 0) = 0 OR v.co_member_id = member_id)
      AND (IFNULL(user_id, 0) = 0 OR v.user_id = user_id)
      AND IF(find_type = '전화번호', v.tel, v.user_name) LIKE CONCAT('%', IFNULL(find, ''), '%')
    ORDER BY v.user_id;
END //

-- user_id 0 adds a user, else updates it (an empty login_pw keeps the stored one). First result set
-- result/msg, then on success the saved user.
CREATE PROCEDURE AC_AppCoUser_Register(IN co_id INT, IN user_id INT, IN login_id VARCHAR(50), IN login_pw VARCHAR(100),
                                       IN state INT, IN role INT, IN user_name VARCHAR(50), IN address VARCHAR(200),
                                       IN address_detail VARCHAR(200), IN tel VARCHAR(30), IN email VARCHAR(100))
BEGIN
    DECLARE v_result BOOLEAN DEFAULT TRUE;
    DECLARE v_msg VARCHAR(100) DEFAULT '';
    DECLARE v_user_id INT DEFAULT user_id;
    IF NOT EXISTS (SELECT 1 FROM ACCo_Company c WHERE c.co_id = co_id) THEN
        SET v_result = FALSE, v_msg = '소속을 선택하여 주시기 바랍니다.';
    ELSEIF user_id > 0 THEN
        UPDATE AC_AppCo_User u
        SET u.co_id = co_id, u.login_pw = IF(login_pw = '', u.login_pw, login_pw), u.state = state, u.role_id = role,
            u.user_name = user_name, u.address = address, u.address_detail = address_detail, u.tel = tel, u.email = email
        WHERE u.user_id = user_id;
        SET v_msg = '사용자 정보가 수정되었습니다.';
    ELSEIF EXISTS (SELECT 1 FROM AC_AppCo_User u WHERE u.login_id = login_id) THEN
        SET v_result = FALSE, v_msg = '이미 사용중인 로그인 ID입니다.';
    ELSE
        INSERT INTO AC_AppCo_User (co_id, login_id, login_pw, state, role_id, user_name, address, address_detail, tel, email)
        VALUES (co_id, login_id, login_pw, state, role, user_name, address, address_detail, tel, email);
        SET v_user_id = LAST_INSERT_ID(), v_msg = '사용자가 등록되었습니다.';
    END IF;
    SELECT v_result AS result, v_msg AS msg;
    IF v_result THEN
        SELECT v.* FROM AC_AppCo_User_View v WHERE v.user_id = v_user_id;
    END IF;
END //

CREATE PROCEDURE AC_AppCo_User_ChangePassword(IN user_id INT, IN login_id VARCHAR(50), IN pw_now VARCHAR(100),
                                              IN pw_change VARCHAR(100), IN pw_confirm VARCHAR(100))
BEGIN
    DECLARE v_result BOOLEAN DEFAULT FALSE;
    DECLARE v_msg VARCHAR(100);
    IF NOT EXISTS (SELECT 1 FROM AC_AppCo_User u WHERE u.user_id = user_id AND u.login_id = login_id AND u.login_pw = pw_now) THEN
        SET v_msg = '현재 비밀번호가 일치하지않습니다.';
    ELSEIF pw_change <> pw_confirm THEN
        SET v_msg = '변경하실 비밀번호와 비밀번호 확인이 일치하지않습니다.';
    ELSE
        UPDATE AC_AppCo_User u SET u.login_pw = pw_change WHERE u.user_id = user_id;
        SET v_result = TRUE, v_msg = '비밀번호가 변경되었습니다.';
    END IF;
    SELECT v_result AS result, v_msg AS msg;
END //

-- result true: the login id is free.
CREATE PROCEDURE AC_AppCoLoginDup_Check(IN login_id VARCHAR(50))
BEGIN
    DECLARE v_result BOOLEAN;
    SET v_result = NOT EXISTS (SELECT 1 FROM AC_AppCo_User u WHERE u.login_id = login_id);
    SELECT v_result AS result, IF(v_result, '사용 가능한 로그인 ID입니다.', '이미 사용중인 로그인 ID입니다.') AS msg;
END //

-- user_id 0 adds an account with no company or role yet (co_id 0, role 0), else updates it.
CREATE PROCEDURE AC_AppCo_InsertUpdate(IN user_id INT, IN login_id VARCHAR(50), IN login_pw VARCHAR(100), IN state INT,
                                       IN user_name VARCHAR(50), IN user_address VARCHAR(200), IN user_address_detail VARCHAR(200),
                                       IN user_tel VARCHAR(30), IN user_email VARCHAR(100))
BEGIN
    DECLARE v_result BOOLEAN DEFAULT TRUE;
    DECLARE v_msg VARCHAR(100);
    IF user_id > 0 THEN
        UPDATE AC_AppCo_User u
        SET u.login_pw = IF(login_pw = '', u.login_pw, login_pw), u.state = state, u.user_name = user_name,
            u.address = user_address, u.address_detail = user_address_detail, u.tel = user_tel, u.email = user_email
        WHERE u.user_id = user_id;
        SET v_msg = '계정 정보가 수정되었습니다.';
    ELSEIF EXISTS (SELECT 1 FROM AC_AppCo_User u WHERE u.login_id = login_id) THEN
        SET v_result = FALSE, v_msg = '이미 사용중인 로그인 ID입니다.';
    ELSE
        INSERT INTO AC_AppCo_User (co_id, login_id, login_pw, state, user_name, address, address_detail, tel, email)
        VALUES (0, login_id, login_pw, state, user_name, user_address, user_address_detail, user_tel, user_email);
        SET v_msg = '계정이 등록되었습니다.';
    END IF;
    SELECT v_result AS result, v_msg AS msg;
END //

CREATE PROCEDURE AC_CoUser_Delete(IN user_id INT)
BEGIN
    DECLARE v_result BOOLEAN;
    DELETE u FROM AC_AppCo_User u WHERE u.user_id = user_id;
    SET v_result = ROW_COUNT() > 0;
    SELECT v_result AS result, IF(v_result, '삭제되었습니다.', '사용자 정보가 없습니다.') AS msg;
END //

-- id 0 adds a memo, else changes its title and contents; returns the memo's id (no row: not saved).
CREATE PROCEDURE ACCo_Memo_Reg(IN id INT, IN co_id INT, IN date VARCHAR(10), IN title VARCHAR(200), IN contents TEXT,
                               IN user_id INT, IN user_name VARCHAR(50))
BEGIN
    DECLARE v_id INT DEFAULT id;
    IF id > 0 THEN
        UPDATE ACCo_Memo m SET m.title = title, m.contents = contents WHERE m.id = id AND m.is_delete = FALSE;
    ELSE
        INSERT INTO ACCo_Memo (co_id, date, title, contents, user_id, user_name)
        VALUES (co_id, date, title, contents, user_id, user_name);
        SET v_id = LAST_INSERT_ID();
    END IF;
    SELECT m.id FROM ACCo_Memo m WHERE m.id = v_id AND m.is_delete = FALSE;
END //

CREATE PROCEDURE ACCo_Memo_Delete(IN id INT, IN user_id INT, IN user_name VARCHAR(50))
BEGIN
    DECLARE v_result BOOLEAN;
    UPDATE ACCo_Memo m SET m.is_delete = TRUE, m.del_dt = NOW() WHERE m.id = id AND m.is_delete = FALSE;
    SET v_result = ROW_COUNT() > 0;
    SELECT v_result AS result, IF(v_result, '메모가 삭제되었습니다.', '메모가 없습니다.') AS msg;
END //

-- The memos of that date of the user's company, deleted ones flagged.
CREATE PROCEDURE ACCo_Memo_Select(IN date VARCHAR(10), IN user_id INT, IN user_name VARCHAR(50))
BEGIN
    SELECT m.id, m.co_id, DATE_FORMAT(m.date, '%Y-%m-%d') AS date, m.title, m.contents, m.user_name,
           DATE_FORMAT(m.reg_dt, '%Y-%m-%d %H:%i:%s') AS reg_dt, m.is_delete,
           DATE_FORMAT(m.del_dt, '%Y-%m-%d %H:%i:%s') AS del_dt
    FROM ACCo_Memo m
    JOIN AC_AppCo_User u ON u.co_id = m.co_id AND u.user_id = user_id
    WHERE m.date = date
    ORDER BY m.id;
END //

DELIMITER ;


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


-- ==========================================================================================
-- Notices and dashboard counts
-- ==========================================================================================


-- ==========================================================================================
-- Phone link: dialled numbers
-- ==========================================================================================

