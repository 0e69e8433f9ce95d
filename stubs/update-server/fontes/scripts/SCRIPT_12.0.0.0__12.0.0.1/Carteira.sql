-- Substituto de um script de actualização da carteira (SCRIPT_12.0.0.0__12.0.0.1.ZIP).
-- Tem de deixar SYS_CFG.versao na versão de destino: o ActualizadorGis confirma-o.
PRINT 'Carteira: 12.0.0.0 -> 12.0.0.1'
GO
CREATE TABLE NOTAS_CARTEIRA (id INT NOT NULL PRIMARY KEY, texto VARCHAR(200) NULL)
GO
INSERT INTO NOTAS_CARTEIRA (id, texto) VALUES (1, 'Criada pelo script 12.0.0.0 -> 12.0.0.1')
GO
UPDATE SYS_CFG SET versao = '12.0.0.1'
GO
